#!/bin/sh
# Stand-in for a GPS receiver on a serial port. It makes a pty pair with socat, links the port's
# end at PORT, and writes the lines of NMEA-FILE into the other end, one a second, over and over,
# until it is stopped. Give the port to b4p.exe as COM4=PORT.
# Use: stubs/gps-receiver.sh PORT NMEA-FILE
if [ "$1" = --feed ]; then
    while true; do
        while IFS= read -r line; do
            printf '%s\r\n' "$line" || exit
            sleep 1
        done < "$2"
    done
fi
exec socat -u EXEC:"'$0' --feed '$(realpath "$2")'" PTY,link="$1",raw,echo=0
