// Stand-in for Pocket Outlook and its library (Email). Its store is kept as files in the device
// folder \Pocket Outlook (/Pocket Outlook under MONO_IOMAP=all): Accounts.txt, one account a line;
// Contacts.txt, one contact a line, "first;last;e-mail 1;e-mail 2;e-mail 3" (the e-mails are
// optional); and Outbox\<account>\, where a sent message is written as a file.
using System;
using System.Collections.Generic;
using System.IO;

namespace Email {
    public class EmailSender {
        private const string Store = "\\Pocket Outlook\\";
        public string[] GetAccounts() {
            return File.Exists(Store + "Accounts.txt") ? File.ReadAllLines(Store + "Accounts.txt") : new string[0];
        }
        public void Send(object form, string account, object message) {
            if (Array.IndexOf(GetAccounts(), account) == -1) {
                throw new ArgumentException("There is no account " + account + ".");
            }
            Message mail = (Message)message;
            string folder = Store + "Outbox\\" + account + "\\";
            Directory.CreateDirectory(folder);
            File.WriteAllText(folder + DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + ".txt", "To: " + string.Join("; ", mail.To) + "\r\nSubject: " + mail.Subject + "\r\n\r\n" + mail.BodyText);
        }
    }
    public class Message {
        public string Subject = "";
        public string BodyText = "";
        public List<string> To = new List<string>();
        public void AddTo(string recipients) {
            To.Add(recipients);
        }
        public object Value {
            get { return this; }
        }
    }
    /// <summary>
    /// The items of a Pocket Outlook folder; each item is the fields of one line of its file.
    /// </summary>
    public class PimCollection {
        private List<string[]> items = new List<string[]>();
        public PimCollection(string folder) {
            foreach (string line in File.ReadAllLines("\\Pocket Outlook\\" + folder + ".txt")) {
                items.Add((line + ";;;;").Split(';'));
            }
        }
        public int Count {
            get { return items.Count; }
        }
        public object GetItem(int index) {
            return items[index];
        }
        public void SortItems(string field, bool descending) {
            int column = Array.IndexOf(Contact.Fields, field);
            items.Sort((a, b) => (descending ? -1 : 1) * string.Compare(a[column], b[column], StringComparison.CurrentCultureIgnoreCase));
        }
    }
    public class Contact {
        public static readonly string[] Fields = { "FirstName", "LastName", "Email1Address", "Email2Address", "Email3Address" };
        public object Value;
        public string FirstName {
            get { return ((string[])Value)[0]; }
        }
        public string LastName {
            get { return ((string[])Value)[1]; }
        }
        public string Email1Address {
            get { return ((string[])Value)[2]; }
        }
        public string Email2Address {
            get { return ((string[])Value)[3]; }
        }
        public string Email3Address {
            get { return ((string[])Value)[4]; }
        }
    }
}
