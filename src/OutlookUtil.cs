/*
 * Detects Outlook and its version from COM registration and the registry. IsOutlookInstalled first
 * tries the unversioned Outlook ProgID. Failing that, it takes the highest numeric Office version
 * under the current user's Office key and tries the versioned ProgID. GetOfficeVersion reads the
 * number after the last dot of the registered current Outlook ProgID and falls back to 9.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.Win32;

namespace QuadaTor
{
    class OutlookUtil
    {
        public static bool IsOutlookInstalled()
        {
            //Try the default way
            Type t = Type.GetTypeFromProgID("Outlook.Application", false);

            if (t == null)
            {
                //Look into the registry for possible version information
                RegistryKey rkDefault = null;
                try
                {
                    rkDefault = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office", false);
                    if (rkDefault != null)
                    {
                        double maxVersion = 0.0;
                        double tmpVersion = 0.0;
                        string[] names = rkDefault.GetSubKeyNames();
                        for (int i = 0; i < names.Length; i++)
                        {
                            tmpVersion = 0.0;
                            try
                            {
                                // Subkey names are parsed with the en-US number format, so '12.0'
                                // reads as 12 on any system culture; non-numeric names throw, are
                                // caught and count as 0.
                                tmpVersion = Convert.ToDouble(names[i], CultureInfo.CreateSpecificCulture("en-US").NumberFormat);
                            }
                            catch { }
                            if (tmpVersion > maxVersion)
                                maxVersion = tmpVersion;
                        }
                        rkDefault.Close();
                        if (maxVersion != 0)
                        {
                            // The version is printed in the current culture, so a comma decimal
                            // separator is turned back into a dot; 12.0 prints as '12', giving
                            // 'Outlook.Application.12'.
                            t = Type.GetTypeFromProgID("Outlook.Application." + maxVersion.ToString().Replace(",", "."), false);
                        }

                    }
                }
                catch
                {
                    // On any registry failure the key is closed and the result depends only on t.
                    if (rkDefault != null)
                        rkDefault.Close();
                }
            }

            return t != null;
        }

        public static int GetOfficeVersion()
        {
            RegistryKey rkCR = null;
            try
            {
                rkCR = Registry.ClassesRoot.OpenSubKey(@"Outlook.Application\CurVer", false);
                if (rkCR != null)
                {
                    // A missing default value falls back to 'Outlook.Application.9'.
                    string CurVer = rkCR.GetValue("", "Outlook.Application.9").ToString();
                    rkCR.Close();
                    int numPosition = CurVer.LastIndexOf(".");
                    if (numPosition >= 0)
                    {
                        // Keeps the text after the last dot, so 'Outlook.Application.16' gives 16.
                        // A non-numeric tail throws, is logged and yields 9, as does a missing
                        // key.
                        CurVer = CurVer.Remove(0, numPosition + 1);
                        return Convert.ToInt32(CurVer);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.Log("Error", ex.Message + ex.StackTrace);
            }
            return 9;
        }
    }
}
