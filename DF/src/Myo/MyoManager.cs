/*
 * Detects and joins the wireless network used by the device through native functions in
 * wlutil.dll. IsDlinkPresent opens a WLAN handle, and if any network adapter's description
 * contains a fixed vendor string it returns the result of MyoConnect. When IsVista reports
 * nonzero, MyoConnect reads a profile name from profile.xml beside the executable, reopens the
 * handle, looks up the matching interface and connects to it. Each failure shows a message box and
 * returns false. When IsVista reports zero, MyoConnect returns true without connecting.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using Base;
using System.Diagnostics;

namespace DF.Myo
{
    public static class MyoManager
    {
        /// <summary>
        /// These entry points are bound from wlutil.dll on first call and take strings as UTF-16.
        /// Callers treat a nonzero UInt32 result as an error.
        /// </summary>
        [DllImport("wlutil.dll", CharSet = CharSet.Unicode)]
        public static extern UInt32 OpenWlanHandle();

        [DllImport("wlutil.dll", CharSet = CharSet.Unicode)]
        public static extern void CloseWlanHandle();

        [DllImport("wlutil.dll", CharSet = CharSet.Unicode)]
        public static extern UInt32 EnumInterfaces(out int numInterfaces);

        [DllImport("wlutil.dll", CharSet = CharSet.Unicode)]
        public static extern UInt32 Connect(Guid guid, string name);

        [DllImport("wlutil.dll", CharSet = CharSet.Unicode)]
        public static extern int IsConnected(Guid guid, int idx);

        [DllImport("wlutil.dll", CharSet = CharSet.Unicode)]
        public static extern int IsVista();

        /// <summary>
        /// MyoConnect treats a 0 result as no matching interface found.
        /// </summary>
        [DllImport("wlutil.dll", CharSet = CharSet.Unicode)]
        public static extern int FindInterface(string name, out Guid guid);

        [DllImport("wlutil.dll", CharSet = CharSet.Unicode)]
        public static extern int DiasbleBackgroundScan(Guid guid);

		/// <summary>
		/// The profile file is resolved against Application.StartupPath, not against the working
		/// directory.
		/// </summary>
		private const string VISTAPROFILE = "profile.xml";

        public static bool IsDlinkPresent()
        {
            uint err = OpenWlanHandle();
            if (err != 0)
            {
                // Code 1062 gets a message asking the user to start the WLAN AutoConfig service;
                // any other nonzero code returns false without a message.
                if (err == 1062)
                {
                    Base.Sysout.Get().DisplayUserMessage(EMessageSeverity.SevereError, "Unable to probe for Myomonitor presence.  The Myomonitor will be disabled.  Start the WLAN AutoConfig service to use the Myomonitor.");
                }
                return false;
            }

            //First, check the ethernet adapter names to see if they match
            NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();

            // The check uses string.Contains, which is ordinal and case-sensitive. The first
            // matching adapter decides the result; with no match, the connection is never
            // attempted.
            foreach (NetworkInterface each in interfaces)
            {
                if (each.Description.Contains("D-Link"))
                {
                    return MyoConnect();
                }
            }

            return false;
        }


        public static bool MyoConnect()
        {
            // A nonzero result takes the profile-and-connect path.
            if (IsVista() != 0)
            {
                //open the myomonitor profile from the hard drive
                string name;
                Guid guid;
                int idx;
                DataSet ds;
                try
                {
                    ds = new DataSet();
                    ds.ReadXml(Application.StartupPath + "\\" + VISTAPROFILE);
                    // Takes the name column of the first row of the WLANProfile table. A missing
                    // file, table or row throws, and the catch-all below turns that into a
                    // message.
                    name = ds.Tables["WLANProfile"].Rows[0]["name"].ToString();
                }
                catch
                {
                    MessageBox.Show("Could not read XML profile!", "MyoManager", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                // Closes the handle opened in IsDlinkPresent before reopening it. Because ||
                // short-circuits, EnumInterfaces runs only if the open succeeded.
                CloseWlanHandle();
                if (OpenWlanHandle() != 0 || EnumInterfaces(out idx) != 0)
                {
                    MessageBox.Show("Could not open Native WiFi.  Contact Evrelix support.");
                    return false;
                }
                // When no interface matches the profile, the user can launch the configuration
                // utility. False is returned either way, so a restart is needed before the device
                // can be used.
                if (FindInterface(name, out guid) == 0)
                {
                    DialogResult res = MessageBox.Show("The Myomonitor cannot be used until the wireless network is configured.\r\n\r\n" +
                        "Press OK to launch the Myomonitor Wireless Configuration utility.  After successful configuration, you must restart EMGworks.",
                        "Myomonitor Network Configuration", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation);
                    if (res == DialogResult.OK)
                    {
                        string fileName = Application.StartupPath + "\\wlconfig.exe";
                        // An exception from Process.Start, such as for a missing executable, is
                        // not caught here and reaches the caller.
                        Process.Start(fileName);
                    }
                    return false;
                }
                // A nonzero Connect result is treated as failure.
                if (Connect(guid, name) != 0)
                {
                    MessageBox.Show("Wlan connect call failed.  Contact Evrelix support.");
                    return false;
                }
                // True here means only that Connect reported success.
                return true;
            }
            return true;
        }
    }
}
