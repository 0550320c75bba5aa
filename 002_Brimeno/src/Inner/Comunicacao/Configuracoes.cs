/*
 * Holds communication and logging settings and loads them from a registry subkey under
 * HKEY_LOCAL_MACHINE. Ler reads each value, applies a floor or a default, and closes the key. If
 * the key cannot be opened, only the connection values get defaults. LocalLog falls back to a temp
 * folder it creates. Equipamento.getInstanceConfiguracao calls Ler on every access, so the values
 * are re-read each time.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace Brimeno.Inner.Comunicacao
{
    public class Configuracoes
    {
        private const string KEY_NAME = @"Software\Brimeno\Inner\1.0";
        private const string VALUE_AUTOONLINE = "AutoOnline";
        private const string VALUE_TIMEOUTCOUNT = "TimeoutCount";
        private const string VALUE_TIMEOUT216 = "Timeout2016";
        private const string VALUE_TRYCOUNT = "TryCount";
        private const string VALUE_TIMEOUTPING = "TimeoutPing";
        private const string VALUE_LOG = "GravarLog";
        private const string VALUE_LOCAL_LOG = "LocalLog";
        private const string VALUE_LOG_ERRO = "LogErro";
        private bool verificaDadosAoConectar;
        private int timeoutCount;
        private int tryCount;
        private bool isGravarLog;
        private bool isGravarLogErro;
        private string localLog;
        /// <summary>
        /// Starts at 5 so the property has a value even when Ler finds no key and never sets it.
        /// </summary>
        private int timeOut216 = 5;

        public int TimeOut216
        {
            get { return timeOut216; }
            set { timeOut216 = value; }
        }

        public int TimeoutCount
        {
            get { return timeoutCount; }
            set { timeoutCount = value; }
        }

        public int TryCount
        {
            get { return tryCount; }
            set { tryCount = value; }
        }

        public bool IsGravarLog
        {
            get { return isGravarLog; }
            set { isGravarLog = value; }
        }

        public bool IsGravarLogErro
        {
            get { return isGravarLogErro; }
            set { isGravarLogErro = value; }
        }

        public string LocalLog
        {
            get
            {
                // A null or empty field means no location was loaded, so a temp folder is created
                // and used instead.
                return localLog == null || localLog == "" ? VerificaDiretorioTemp() : localLog;
            }

            set { localLog = value; }
        }

        public void Ler()
        {
            RegistryKey key = null;
            try
            {
                // A failure to open is only logged. key stays null and the defaults branch below
                // runs.
                key = Registry.LocalMachine.OpenSubKey(KEY_NAME);
            }
            catch (Exception e)
            {
                Utils.GravarErros(e);
            }

            if (key != null)
            {
                if (key.GetValue(VALUE_AUTOONLINE) != null)
                {
                    // TryParse leaves false when the text is not a boolean.
                    Boolean.TryParse(key.GetValue(VALUE_AUTOONLINE).ToString(), out verificaDadosAoConectar);
                }
                else
                {
                    verificaDadosAoConectar = false;
                }

                // Numbers are kept only above a floor. TimeoutCount must be over 3, so "2" becomes
                // 4 and "10" stays 10. Timeout216 must be at least 1 or becomes 5. TryCount must
                // be over 200, so "50" becomes 200.
                timeoutCount = key.GetValue(VALUE_TIMEOUTCOUNT) != null && Utils.RetornaNumero(key.GetValue(VALUE_TIMEOUTCOUNT).ToString()) > 3 ? Utils.RetornaNumero(key.GetValue(VALUE_TIMEOUTCOUNT).ToString()) : 4;
                timeOut216 = key.GetValue(VALUE_TIMEOUT216) != null && Utils.RetornaNumero(key.GetValue(VALUE_TIMEOUT216).ToString()) >= 1 ? Utils.RetornaNumero(key.GetValue(VALUE_TIMEOUT216).ToString()) : 5;
                tryCount = key.GetValue(VALUE_TRYCOUNT) != null && Utils.RetornaNumero(key.GetValue(VALUE_TRYCOUNT).ToString()) > 200 ? Utils.RetornaNumero(key.GetValue(VALUE_TRYCOUNT).ToString()) : 200;

                if (key.GetValue(VALUE_LOG) != null)
                {
                    Boolean.TryParse(key.GetValue(VALUE_LOG).ToString(), out isGravarLog);
                }
                else
                {
                    isGravarLog = false;
                }

                // A missing or empty log location is replaced by a fixed folder on drive C.
                localLog = key.GetValue(VALUE_LOCAL_LOG) != null && key.GetValue(VALUE_LOCAL_LOG).ToString() != "" ? key.GetValue(VALUE_LOCAL_LOG).ToString() : "C:\\Temp";

                if (key.GetValue(VALUE_LOG_ERRO) != null)
                {
                    Boolean.TryParse(key.GetValue(VALUE_LOG_ERRO).ToString(), out isGravarLogErro);
                }
                else
                {
                    isGravarLogErro = false;
                }

                key.Close();
            }
            else
            {
                // Without the key, only these three values are reset; TryCount becomes 1000 here
                // instead of the 200 floor. The other fields keep what they held, including a null
                // log location that LocalLog resolves.
                verificaDadosAoConectar = false;
                timeoutCount = 4;
                tryCount = 1000;
            }


        }

        /// <summary>
        /// Uses drive C if it exists; otherwise it takes the first two characters of the running
        /// assembly's folder, its drive such as "D:". It creates the temp folder there if needed
        /// and returns the path with a trailing backslash.
        /// </summary>
        private string VerificaDiretorioTemp()
        {
            string StrTemp = @"C:";

            if (!Directory.Exists(StrTemp))
            {
                StrTemp = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location).Substring(0, 2);
            }

            if (!Directory.Exists(StrTemp + @"\temp\"))
            {
                Directory.CreateDirectory(StrTemp + @"\temp\");
            }

            return StrTemp + @"\temp\";
        }

    }
}
