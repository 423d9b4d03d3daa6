using System;
using System.ComponentModel;
using System.Windows.Forms;
using EVTARIX.CommonLib;

namespace EVTARIX.CommonLib.Example
{
    // A class guarded by the library's licence provider.
    [LicenseProvider(typeof(CLicenseProvider))]
    public class LicensedWidget
    {
        public LicensedWidget()
        {
            LicenseManager.Validate(typeof(LicensedWidget), this);
        }
    }

    static class Program
    {
        // Shows a dialog and closes it after closeMs, as a user clicking its default button would.
        static DialogResult ShowFor(Form form, int closeMs)
        {
            Timer timer = new Timer();
            timer.Interval = closeMs;
            timer.Tick += delegate { timer.Stop(); form.Close(); };
            timer.Start();
            DialogResult result = form.ShowDialog();
            Console.WriteLine("{0}: {1}x{2}, closed with {3}", form.GetType().Name, form.Width, form.Height, result);
            return result;
        }

        [STAThread]
        static void Main(string[] args)
        {
            string product = args.Length > 0 ? args[0] : "Z-TOOL 2.0";
            int closeMs = args.Length > 1 ? Int32.Parse(args[1]) : 2000;

            DateTime start = DateTime.Now;
            Application.Run(new FormSplash(product, "ZigBee 1.0 Release", "Version 1.0.0", closeMs));
            Console.WriteLine("FormSplash: closed itself after {0} ms", (int)(DateTime.Now - start).TotalMilliseconds);

            ShowFor(new FormAbout(product, "ZigBee 1.0 Release", "Version 1.0.0"), closeMs);

            FormLicenseInfo info = new FormLicenseInfo();
            info.SetInfo(true, 30);
            ShowFor(info, closeMs);

            Console.WriteLine("Licence check: IsValid = {0}", LicenseManager.IsValid(typeof(LicensedWidget)));
            try
            {
                new LicensedWidget();
                Console.WriteLine("Licence check: granted");
            }
            catch (LicenseException ex)
            {
                Console.WriteLine("Licence check: refused ({0})", ex.Message);
            }
        }
    }
}
