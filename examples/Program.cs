// The example: with the adb stand-in beside it, it finds the phone, makes it the working device,
// starts the agent app, lists the phone's apps, and converts a vCard file into a CSV file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using DALMEVIA.PCSuit;
using PCSuitLibary.Adapter.Application;
using PCSuitLibary.DataStruct;
using PCSuitLibary.Model.Contact;

namespace PCSuit.Example
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // Main expects exactly two arguments, the vCard file to read and the CSV file to
            // write. Any other count prints the usage and exits with 2, while a missing phone or
            // app list exits with 1.
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: PCSuit.Example.exe contacts.vcf contacts.csv");
                return 2;
            }
            DeviceManagerEx devices = DeviceManagerEx.GetInstance();
            List<AndroidDevice> phones = devices.GetAndroidDevices(true);
            if (phones.Count == 0)
            {
                Console.Error.WriteLine("no phone found");
                return 1;
            }
            // The first phone found becomes the current device, and the next line prints what
            // AdbService reports as its working device.
            devices.CurrentAndroidDevice = phones[0];
            Console.WriteLine("phone: " + AdbService.Instance.GetWorkDevice());
            Console.WriteLine("agent started: " + AdbService.Instance.StartUp("com.norvitec.agent/.MainActivity"));

            AppManInfo apps = null;
            // GetAppList answers through a callback. The event lets Main block until the callback
            // sets it, for at most 20 seconds, and a null list counts as failure too.
            ManualResetEvent done = new ManualResetEvent(false);
            ApplicationAdapter.GetInstance().GetAppList(false, (error, info) => { apps = info; done.Set(); });
            if (!done.WaitOne(20000) || apps == null)
            {
                Console.Error.WriteLine("no app list");
                return 1;
            }
            foreach (AppItemInfo app in apps.userAppList)
                Console.WriteLine("app: " + app.packageName);

            List<Contact> contacts = new List<Contact>();
            List<Group> groups = null;
            // ImportVCard fills contacts and receives groups by ref, starting from null. Both go
            // to ExportCSV, which writes the Windows Mail CSV layout through the writer, and the
            // writer is disposed when the using block ends.
            ContactsVCard.ImportVCard(args[0], ref contacts, ref groups);
            using (StreamWriter writer = new StreamWriter(args[1]))
                ContactsCSV.ExportCSV(writer, ContactImportExportHelper.Type.CSV_WINDOWS_MAIL, args[1], contacts, groups);
            Console.WriteLine(contacts.Count + " contacts written to " + args[1]);
            return 0;
        }
    }
}
