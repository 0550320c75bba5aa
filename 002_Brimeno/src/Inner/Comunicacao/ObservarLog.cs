/*
 * Appends packet traffic to daily text files, one per device, named by device number or by IP
 * address. Gravar builds a line of timestamp, identifier, type and packet length and passes it to
 * observer_Log, which picks the file name. GerarLog then adds the packet bytes in hex and writes
 * the line while holding a mutex.
 */
using System;
using System.IO;
using System.Threading;
using Brimeno.Inner.Interface;

namespace Brimeno.Inner.Comunicacao
{
    public class ObservarLog : IObservarLog
    {
        private string nome;

        public event EventHandler<Log> OnLog;

        private Mutex mutex = new Mutex(false);

        public ObservarLog()
        {
            // observer_Log is also subscribed to OnLog, so raising OnLog writes the same way;
            // Gravar calls it directly.
            OnLog += new EventHandler<Log>(observer_Log);
        }

        public string Nome
        {
            get { return nome; }
            set { nome = value; }
        }

        public void Gravar(byte[] pacote, string tipo, int numeroInner, string ip, DateTime data)
        {
            string conteudo = "";
            // ip is used even when a number is given, so a null ip throws here.
            ip = ip.Replace('.', '_');

            // A nonzero number picks the per-number file, as in "...|5|tipo|12". Number 0 uses the
            // IP, with dots turned into underscores.
            if (numeroInner != 0)
            {
                conteudo = data.ToString("dd/MM/yyyy HH:mm:ss fff") + "|" + numeroInner + "|" + tipo + "|" + pacote.Length;
                observer_Log(this, new Log(conteudo, numeroInner, pacote));
            }
            else
            {
                conteudo = data.ToString("dd/MM/yyyy HH:mm:ss fff") + "|" + ip + "|" + tipo + "|" + pacote.Length;
                observer_Log(this, new Log(conteudo, ip, pacote));
            }
        }

        private void observer_Log(object sender, Log e)
        {
            if (e.NumeroInner > 0)
            {
                GerarLog(e.NumeroInner.ToString(), e.Pacote, e.Conteudo);
            }
            else if (e.IP != null && !e.IP.Equals(""))
            {
                GerarLog(e.IP.Replace('.', '_'), e.Pacote, e.Conteudo);
            }
        }

        private void GerarLog(string identificador, byte[] pacote, string conteudo)
        {
            // The mutex makes writes from this instance take turns, so lines from different
            // threads don't mix. finally releases it even after an error.
            mutex.WaitOne();
            StreamWriter writer = null;
            try
            {
                // Each day gets a folder named in yyyyMMdd form under the log location, and that
                // location is read from the settings on every write.
                string diretorio = Equipamento.getInstanceConfiguracao().LocalLog + "\\" + DateTime.Now.ToString("yyyyMMdd");

                if (!Directory.Exists(diretorio))
                    Directory.CreateDirectory(diretorio);

                writer = new StreamWriter(diretorio + "\\\\Log_Inner_" + identificador + ".txt", true);
                // BitConverter.ToString writes the bytes as dash-separated hex pairs, such as
                // 01-2C.
                writer.WriteLine(conteudo + "|" + BitConverter.ToString(pacote));
            }
            catch (IOException)
            {
            }
            catch (Exception ex)
            {
                // I/O errors such as a locked file are dropped without a record, while other
                // errors go to Utils.GravarErros.
                Utils.GravarErros(ex);
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                }
                mutex.ReleaseMutex();
            }
        }
    }
}
