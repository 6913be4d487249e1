/*
 * Imports sale files. LoadFiles lists the .dat files in the configured folder. ProcessFile waits
 * until a file is free, parses its fixed-width lines, writes them through the repository and moves
 * the file into a FicheirosProcessados subfolder. Header lines starting with T open a ticket and
 * delete its earlier rows, and detail lines starting with t fill the shared Ticket and insert one
 * row each. Any parse or insert error propagates and leaves the file in place, so the next scan
 * finds it again.
 */
using System.Data.OleDb;
using System.Globalization;
using ZSZenithSync.Processor.Model;
using System.Text.RegularExpressions;
using ZSZenithSync.Processor.Repository;

namespace ZSZenithSync.Processor.Services
{
    public class TicketService : ITicketService
    {
        private ConfigIni _configIni;
        IZenithRegistersRepository _repo;

        public static ITicketService Initialize(ConfigIni configIni)
        {
            TicketService instance = new TicketService();
            instance._configIni = configIni;
            // The repository reads and decrypts the XDL file now, so configuration errors surface
            // at construction.
            instance._repo = ZenithRegistersRepository.Initialize(configIni);

            return instance;
        }

        public Dictionary<int, string> LoadFiles()
        {
            DirectoryInfo d = new DirectoryInfo(_configIni.PathFiles);
            // Only the top folder is listed, so files already moved into FicheirosProcessados are
            // not listed again.
            FileInfo[] files = d.GetFiles("*.dat");
            Dictionary<int, string> _files = new Dictionary<int, string>();

            // Keys run from 1 to n in the order GetFiles returns, which is not guaranteed to be
            // sorted.
            int x = 1;
            foreach (FileInfo file in files)
            {
                _files.Add(x, file.Name);
                x++;
            }
            return _files;
        }

        public bool ProcessFile(string ficheiro)
        {
            string caminhoFicheiro = _configIni.PathFiles + "/" + ficheiro;
            // A file still being copied into the folder is held open by its writer: the import
            // waits until the file can be opened alone.
            while (File.Exists(caminhoFicheiro))
            {
                // Only IOException is retried, every 500 ms with no limit; other errors such as
                // denied access propagate. If the file disappears, the loop ends and ReadAllLines
                // throws.
                try { using (File.Open(caminhoFicheiro, FileMode.Open, FileAccess.Read, FileShare.None)) break; }
                catch (IOException) { Thread.Sleep(500); }
            }
            string[] lines = File.ReadAllLines(caminhoFicheiro);
            Ticket _ticket = null;

            // Both patterns require the date and time joined as dd-MM-yyyyHH:mm:ss from position
            // 1, and matching is case-sensitive, so T marks a header and t a detail line.
            string regexTipoEncabeca = @"^[T]\d{2}-\d{2}-\d{4}\d{2}:\d{2}:\d{2}.*";
            string regexTipoLinha = @"^[t]\d{2}-\d{2}-\d{4}\d{2}:\d{2}:\d{2}.*";

            //verifica em todas linhas
            foreach (string line in lines)
            {
                //se for encabeçado, grava estes valores e inicia a variável para gravar as linhas
                if (Regex.IsMatch(line, regexTipoEncabeca))
                {
                    _ticket = new Ticket();
                    // Characters 20 to 23 hold the ticket number and 34 to 35 the vendor; a short
                    // line or a non-numeric vendor throws.
                    _ticket.TicketNumber = line.Substring(20, 4);
                    _ticket.Vendor = int.Parse(line.Substring(34, 2));
                    // Deleting first lets a re-imported file replace its rows instead of
                    // duplicating them.
                    _repo.DeleteTicket(_ticket.TicketNumber);
                }
                else if (Regex.IsMatch(line, regexTipoLinha))
                {
                    // Detail lines that come before any header are skipped.
                    if (_ticket != null)
                    {
                        _ticket.TypeArticle = int.Parse(line.Substring(95, 1));
                        if (_ticket.TypeArticle == 0)
                        {
                            // Type 0 is weighed, in six digits of thousandths: "001250" gives
                            // 1.25, which ToString writes as "1,25" in a comma-decimal culture and
                            // is rewritten as "1.25".
                            _ticket.Qtd = double.Parse(line.Substring(101, 6)) / 1000;
                            _ticket.IsWeight = 1;
                            _ticket.QuantityReplaced = _ticket.Qtd.ToString().Replace(",", ".");
                        }
                        else
                        {
                           _ticket.IsWeight = 0;
                           // Other types take a three-digit count at 137 to 139: "002" gives 2 and
                           // the string "2", which has no separator to replace.
                           _ticket.Qtd = double.Parse(line.Substring(137, 3));
                           _ticket.QuantityReplaced = _ticket.Qtd.ToString();
                        }

                        _ticket.Plu = int.Parse(line.Substring(21, 4));


                        // Price is six digits of hundredths: "000499" gives 4.99, stored as
                        // "4.99".
                        _ticket.Price = double.Parse(line.Substring(107, 6)) / 100;
                        _ticket.PriceConverted=_ticket.Price.ToString().Replace(",", ".");

                        // Characters 1 to 18 hold the same date and time the regex checked.
                        _ticket.DataHora =
                            DateTime.ParseExact(line.Substring(1, 18), "dd-MM-yyyyHH:mm:ss", CultureInfo.InvariantCulture);


                        _repo.InsertRegister(_ticket);
                        _ticket.Operation += 1;
                    }
                }
            }

            // This is reached only when every line parsed and inserted.
            RenameAndMoveFiles(caminhoFicheiro); //move o ficheiro para a pasta de processados

            return true;
        }
        
        private void RenameAndMoveFiles(string nomeFicheiro)
        {
            // Define the destination directory
            string destinationDir = _configIni.PathFiles + "/"+"FicheirosProcessados";

            // Get the file name
            string fullFilePath = Path.GetFileName(nomeFicheiro);

            // Ensure source directory exists
            if (!Directory.Exists(_configIni.PathFiles))
            {
                throw new Exception("Source directory does not exist.");
            }

            // Ensure destination directory exists
            if (!Directory.Exists(destinationDir))
            {
                Directory.CreateDirectory(destinationDir);
            }

            // This path is rebuilt from the configured folder plus the file name, so it names the
            // same file that was read.
            string sourceFilePath = Path.Combine(_configIni.PathFiles, fullFilePath);
            if (File.Exists(sourceFilePath))
            {
                // Overwriting means a later file with the same name replaces the earlier processed
                // copy.
                string destinationPath = Path.Combine(destinationDir, fullFilePath);

                // Move the file
                File.Move(sourceFilePath, destinationPath, true); // Overwrites existing file if needed
            }
            else
            {
                // This is thrown if the file vanished after reading, and its rows stay inserted.
                throw new Exception($"File '{nomeFicheiro}' not found in '{_configIni.PathFiles}'.");
            }
        }
    }
}
