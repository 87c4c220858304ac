/*
 * Holds four home URLs and the index of the selected one as static state shared by both forms. The
 * static constructor finds the ini file beside the executable and loads it before first use.
 * save_inifile writes the same key=value format back, so a saved file reloads to the same values.
 */
using System;
using System.Windows.Forms;

namespace com.bratanix
{
    public class Master
    {
        static private string IniFile;
        static public int urlNo = 0;
        static public string[] mainUrl = new string[4];

        static Master()
        {
            string appfullname = System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase;
            // Everything up to and including the last backslash is kept as the directory. With no
            // backslash, ".\\" is used.
            int n = appfullname.LastIndexOf('\\');   // See the prog name

            string dbdir = (n > -1) ? appfullname.Substring(0, n + 1) : ".\\";
            IniFile = dbdir + "Pocket_ERP_web.ini.txt";
            load_inifile();
        }

        static private void load_inifile()
        {
            try
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(IniFile);
                if (fi.Exists)
                {
                    // Inifile exists: read settings...

                    System.IO.StreamReader sr = new System.IO.StreamReader(IniFile);
                    String line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        // A line with no '=' or with '=' as its first non-blank character is
                        // skipped. Unknown keys fall through the switch.
                        int m = line.Trim().IndexOf('=');
                        if (m > 0)
                        {
                            string key = line.Substring(0, m);
                            switch (key)
                            {
                                case "MAINURL1": mainUrl[0] = line.Trim().Substring(m + 1); break;
                                case "MAINURL2": mainUrl[1] = line.Trim().Substring(m + 1); break;
                                case "MAINURL3": mainUrl[2] = line.Trim().Substring(m + 1); break;
                                case "MAINURL4": mainUrl[3] = line.Trim().Substring(m + 1); break;

                                case "URLNO":
                                    try { urlNo = Convert.ToInt32(line.Trim().Substring(m + 1)); }
                                    catch { }
                                    // A non-numeric value keeps the previous urlNo. An
                                    // out-of-range one, e.g. URLNO=7, becomes 0, so mainUrl[urlNo]
                                    // stays in bounds.
                                    if (urlNo < 0 || urlNo > 3) urlNo = 0;
                                    break;
                            }
                        }
                    }
                    sr.Close();
                }
            }
            // In any case way:
            finally
            {
                // Runs even when the file is missing or reading throws, so the selected slot ends
                // up non-empty. An exception from reading still propagates after this.
                if (mainUrl[urlNo] == null || mainUrl[urlNo] == String.Empty)
                    mainUrl[urlNo] = "http://pda.erp-host.example";
            }
        }
        static public bool save_inifile()
        {
            bool retval = false;

            try
            {
                // Passing false overwrites the whole file. A null slot is written as an empty
                // value after '='.
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(IniFile, false))
                {
                    for (int i = 0; i <= 3; i++)
                    {
                        sw.WriteLine(String.Format("MAINURL{0}={1}", i + 1, mainUrl[i])); 
                    }
                    sw.WriteLine("URLNO="+urlNo.ToString());
                    sw.Close();
                }
                retval = true;
            }
            catch (Exception e2) { MessageBox.Show(e2.Message); }
            return retval;
        }

    }
}
