/*
 * Polls a device's HTTP log page every ten seconds with the user name and password from the
 * command line, appending each fetched body to a per-IP text file under a timestamp header. Main
 * needs exactly three arguments and passes them to Go, whose endless loop ends only when an
 * exception, such as a failed connection or timeout, is caught. The exception message is then
 * appended to a file named Exception and the program returns. Once the log file reaches a million
 * bytes it is copied to the next free numbered backup and deleted, so the next pass starts a fresh
 * file.
 */
using System;
using System.IO;
using System.Net;

namespace clog
{
    class LogDownloader
    {
        [STAThread]
        static void Main(string[] args)
        {
            string ip = "", user = "", pass = "";

            // Any other argument count only prints the usage line and fetches nothing.
            if (args.Length == 3)
            {
                ip = args[0];
                user = args[1];
                pass = args[2];
                Console.WriteLine("Start log from base : "+ip);
                Go(ip, user, pass);
            }
            else Console.WriteLine("Input error : clog.exe ip user password");
        }
        static void Go(string ip, string user, string pass)
        {
            try
            {
                string Url = @"http://" + ip + @"/!log";
                int backup_no = 1;
                for (; ; )
                {
                    Console.WriteLine("Connect to base....");
                    NetworkCredential myNetworkCredential = new NetworkCredential(user, pass);
                    HttpWebRequest myHttpWebRequest = (HttpWebRequest)WebRequest.Create(Url);
                    myHttpWebRequest.Credentials = myNetworkCredential;
                    // The timeout is in milliseconds, so a base slower than two seconds throws and
                    // ends the whole polling loop through the catch below.
                    myHttpWebRequest.Timeout = 2000;
                    HttpWebResponse myHttpWebResponse = (HttpWebResponse)myHttpWebRequest.GetResponse();
                    Console.WriteLine("Connection ok");

                    StreamReader sr = new StreamReader(myHttpWebResponse.GetResponseStream(), System.Text.Encoding.ASCII);
                    Console.WriteLine("Dump log");
                    // Append mode creates the file on first use and keeps entries from earlier
                    // runs.
                    FileStream fs = new FileStream(@"./Clog_"+ip+".txt", FileMode.Append, FileAccess.Write);
                    StreamWriter sw = new StreamWriter(fs);

                    string report = sr.ReadToEnd() ;
                    Console.WriteLine("Write log to file");
                    sw.WriteLine("-------- " + DateTime.Now + " --------");
                    sw.Write(report);

                    sw.Close(); 
                    fs.Close();

                    Console.WriteLine("Connection to base closed!");
                    Console.WriteLine("Wait 10 sec.....");
                    sr.Close();
                    myHttpWebResponse.Close();
                    myHttpWebRequest = null;
                    System.Threading.Thread.Sleep(10000);

                    FileInfo backup_file = new FileInfo(@"./Clog_" + ip + ".txt");
                    // The size is read after the writer is closed, so it includes this pass's
                    // dump.
                    if (backup_file.Length >= 1000000) // file size 1 MB -> backup file
                    {
                        Console.WriteLine("File backuped");
                        // Skip backup numbers whose files are already in the folder.
                        while (File.Exists(@"./Clog_" + ip + "_backup_" + backup_no + ".txt")) backup_no++;
                        // With _backup_1 present, this writes _backup_2 and leaves backup_no at 3.
                        backup_file.CopyTo(@"./Clog_" + ip + "_backup_" +(backup_no++) + ".txt");
                        backup_file.Delete();
                    }
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("Exeception : "+ex.Message);
                Console.WriteLine("type : cat Exception");

                FileStream fs = new FileStream(@"./Exception", FileMode.Append, FileAccess.Write);
                StreamWriter sw = new StreamWriter(fs);
                sw.WriteLine("*************************");
                sw.WriteLine(ex.Message);
                sw.Close();fs.Close();
            }
        }

    }
}
