/*
 * Reads four installer paths from eimzayol.xml, removes existing Java, ACS Unified, Akia and jbys
 * installs, then reinstalls them. Removal goes through wmic for the first two, each product's
 * uninstaller executable if present, and for jbys a javaw kill, folder deletion and desktop batch
 * removal. Every external process is awaited before the next step, so the console steps run
 * strictly one after another. The static source fields are the only shared state and must be
 * filled by xmlconverter before any installer method runs.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using System.Threading.Tasks;

namespace Eimza
{
    class Program
    {
        /// <summary>
        /// Filled once by xmlconverter, and null when the XML lacks the matching element, in which
        /// case the installer's Process.Start throws and its catch reports the failure.
        /// </summary>
        public static string jbyssource;
        public static string Acssource;
        public static string javasource;
        public static string akiasource;
        static void Main(string[] args)
        {

            // Must run first because every installer below reads the fields it sets, and an
            // exception here (missing or malformed XML) ends the program before anything is
            // removed.
            xmlconverter();
            deletehelper("Java");
            deletehelper("ACS Unified");
            // Uninstallers whose file does not exist are skipped without any message.
            rununinstaller(@"C:\Program Files\Akia\uninstall.exe");
            rununinstaller(@"C:\jbys\unins000.exe");
            // Runs after the jbys uninstaller so that leftover files and the desktop batch are
            // cleared even if that uninstaller left them behind.
            jbysdel();
            // Install order is java, ACS, Akia, jbys, and each call blocks until its installer
            // exits.
            java();
            Acs();
            akia();
            jbys();






            // Keeps the console open so the printed results can be read.
            Console.ReadLine();
        }

        static void xmlconverter()
        {
            XDocument xmldoc = XDocument.Load("eimzayol.xml");

            // Takes the first element named jbys at any depth and its child source; the explicit
            // string cast yields null when either element is missing instead of throwing.
            jbyssource = (string)xmldoc.Descendants("jbys")
                       .Select(x => x.Element("source"))
                       .FirstOrDefault();
            Acssource = (string)xmldoc.Descendants("Acs")
                       .Select(x => x.Element("source"))
                       .FirstOrDefault();
            javasource = (string)xmldoc.Descendants("java")
                       .Select(x => x.Element("source"))
                       .FirstOrDefault();
            akiasource = (string)xmldoc.Descendants("akia")
                       .Select(x => x.Element("source"))
                       .FirstOrDefault();

        }
        static void jbysdelhelper()
        {
            try
            {
                
                // The name is given without ".exe", and every javaw process on the machine is
                // matched, not only ones started from C:\jbys.
                Process[] processes = Process.GetProcessesByName("javaw");

                
                foreach (Process process in processes)
                {
                    // An exception from any Kill leaves the loop for the catch, so processes after
                    // it in the array stay running.
                    process.Kill(); 
                    Console.WriteLine($"Process {process.Id} killed.");
                }

                // An empty array is not an error; it only prints this notice.
                if (processes.Length == 0)
                {
                    Console.WriteLine("No javaw.exe processes found.");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("An error occurred: " + ex.Message);
            }
            
        }
        static void jbysdel()
        {
            // Stops javaw before removing C:\jbys, since files held open by a running process
            // could block the delete.
            jbysdelhelper();


            Process process = new Process();

           
            process.StartInfo.FileName = "cmd.exe";
            // Redirection of the standard streams requires UseShellExecute to be false.
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardInput = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.CreateNoWindow = true;

            process.Start();

            
            // /s removes the whole tree and /q suppresses the confirmation prompt; the path is
            // quoted in the command string.
            process.StandardInput.WriteLine("rd /s /q \"C:\\jbys\"");
            process.StandardInput.Flush();
            // Closing stdin gives cmd end of input so it exits; without it WaitForExit would never
            // return.
            process.StandardInput.Close();

            // Çıktıları cmd bitmeden oku; yoksa dolan boru cmd'yi bekletir
            Task<string> errorTask = process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            
            // cmd's exit code here is that of the rd command, so a failed delete shows as nonzero.
            Console.WriteLine($"Exit Code: {process.ExitCode}");

          
            // The stderr task started before WaitForExit, so by now it has read everything and
            // Result does not block for long.
            string error = errorTask.Result;
            Console.WriteLine("Output: " + output);
            Console.WriteLine("Error: " + error);


            // jbys later moves a new copy to this path, and File.Move throws when the destination
            // already exists, so this deletion has to happen first.
            string filePath = "C:\\Users\\Public\\Desktop\\startJbysClient.bat";

            try
            {
                // Dosyanın olup olmadığını kontrol et
                if (File.Exists(filePath))
                {
                    // Dosyayı sil
                    File.Delete(filePath);
                    Console.WriteLine("Dosya başarıyla silindi.");
                }
                else
                {
                    Console.WriteLine("Dosya bulunamadı.");
                }
            }
            catch (Exception ex)
            {
                // Hata oluşursa hatayı ekrana yazdır
                Console.WriteLine("Dosya silinirken bir hata oluştu: " + ex.Message);
            }
        }
        static void jbys()
        {
            
            
            Process process = new Process();
            // A null path from the XML makes Start throw, which lands in the catch and prints the
            // missing-file message.
            process.StartInfo.FileName = jbyssource;
            process.StartInfo.UseShellExecute = true;
            process.StartInfo.RedirectStandardOutput = false;
            process.StartInfo.RedirectStandardError = false;
            process.StartInfo.CreateNoWindow = false;

            try
            {
                
                process.Start();
                // The batch file below is looked for only after the installer has exited, because
                // it is expected to be created by that install.
                process.WaitForExit(); 
                Console.WriteLine("jbys Yükleme işlemi başlatıldı.");

            }
            catch (Exception)
            {
                
                Console.WriteLine("jbys yükleme hatası dosya yok");
            }

            string sourceFilePath = "C:\\jbys\\startJbysClient.bat";  
            string destinationFilePath = "C:\\Users\\Public\\Desktop\\startJbysClient.bat";

            try
            {
                
                if (File.Exists(sourceFilePath))
                {
                    // Throws IOException if the destination exists; jbysdel deleted it earlier in
                    // the run.
                    File.Move(sourceFilePath, destinationFilePath);  
                    Console.WriteLine("Dosya başarıyla taşındı.");
                }
                else
                {
                    Console.WriteLine("Kaynak dosya bulunamadı.");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Bir hata oluştu: " + ex.Message);
            }
        }
        static void rununinstaller(string fileName)
        {
            
            // A missing path means the whole method does nothing and prints nothing.
            if (File.Exists(fileName))
            {
            
                Process process = new Process();
                process.StartInfo.FileName = fileName;
                process.StartInfo.UseShellExecute = true;
                process.StartInfo.RedirectStandardOutput = false;
                process.StartInfo.RedirectStandardError = false;
                process.StartInfo.CreateNoWindow = false;

                try
                {
                    
                process.Start();
                process.WaitForExit(); 
                Console.WriteLine(fileName + " kaldırma işlemi başlatıldı.");
                }
                catch (Exception)
                {

                // Printed for any start failure, not only a missing install, since the file's
                // existence was already checked.
                Console.WriteLine(fileName + " yüklü değil");
            }

            }
        }

        static void deletehelper(string name)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo();
            // Keeps only letters, digits, space, dot, hyphen and underscore, so quotes cannot end
            // the WQL string early; for example "ACS Unified" passes through unchanged.
            string productName = new string((name ?? string.Empty).Where(c => char.IsLetterOrDigit(c) || c == ' ' || c == '.' || c == '-' || c == '_').ToArray());

            
            startInfo.FileName = "cmd.exe";
            // The trailing %% acts as a LIKE wildcard, so every installed product whose name
            // starts with productName is uninstalled, not just an exact match.
            startInfo.Arguments = $"/C wmic product where \"name like '{productName}%%'\" call uninstall /nointeractive";
            startInfo.CreateNoWindow = true;
            startInfo.UseShellExecute = false;

            Process process = Process.Start(startInfo);

            process.WaitForExit();

            int exitCode = process.ExitCode;
            process.Close();

            // Only exit code 0 counts as success; any other code, whatever its cause, is reported
            // as not installed.
            if (exitCode == 0)
            {
                
                Console.WriteLine(name +" kaldırma işlemi başlatıldı.");
            }
            else
            {
                Console.WriteLine(name + " uygulama yüklü değil");
            }
        }

        static void Acs()
        {
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = Acssource
            };


            Process process = new Process
            {
                StartInfo = startInfo
            };

            try
            {
                process.Start();
            
                process.WaitForExit();
                // Printed whenever the installer exits, whatever its exit code, since ExitCode is
                // never checked.
                Console.WriteLine("ACS kurulumu tamamlandı.");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Kurulum sırasında bir hata oluştu: " + ex.Message);
            }

        }
        static void java()
        {
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = javasource
                ,Arguments = "/s"
            };


            Process process = new Process
            {
                StartInfo = startInfo
            };

            try
            {
                process.Start();

                process.WaitForExit();
                Console.WriteLine("Java kurulumu tamamlandı.");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Kurulum sırasında bir hata oluştu: " + ex.Message);
            }

        }
        static void akia()
        {
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = akiasource
            };


            Process process = new Process
            {
                StartInfo = startInfo
            };

            try
            {
                // A null or empty akiasource makes Start throw here, so the error message is
                // printed instead of the completion message.
                process.Start();

                process.WaitForExit();
                Console.WriteLine("Akia kurulumu tamamlandı.");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Kurulum sırasında bir hata oluştu: " + ex.Message);
            }
        }
    }
    

}
