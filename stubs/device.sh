#!/bin/sh
# Lays out the Pocket PC's folders on this machine, where b4p.exe finds them under MONO_IOMAP=all:
# /My Documents; the Pocket Outlook store (/Pocket Outlook, see stubs/Email.cs); and the stand-ins
# for the device programs tmail.exe and notes.exe (in /windows) and FlexMail.exe (in
# /Program Files/FlexMail, registered as FlexMail's InstallDir). Each stand-in records the
# arguments that it was started with (the text that Other.Shell hands on), a line appended to
# <program>.log beside it.
set -e
mkdir -p "/My Documents" "/Pocket Outlook/Outbox" /windows "/Program Files/FlexMail"
touch "/Pocket Outlook/Accounts.txt" "/Pocket Outlook/Contacts.txt"
for program in /windows/tmail.exe /windows/notes.exe "/Program Files/FlexMail/FlexMail.exe"; do
    cat > "$program" <<'STANDIN'
#!/bin/sh
# Stand-in for a device program: records the arguments that it was started with in <program>.log.
printf '%s\n' "$*" >> "$0.log"
STANDIN
    chmod +x "$program"
done
csharp -e 'Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"Security\AppInstall\WebIS FlexMail 4").SetValue("InstallDir", @"\Program Files\FlexMail");'
