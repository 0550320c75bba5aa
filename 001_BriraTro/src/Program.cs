/*
 * Command-line entry point that enrolls two fingerprint templates for one user and saves them.
 * Main parses the arguments into the shared Template instance and Utils.idioma, then
 * CapturarDigital captures twice through LeitoLM.CapturarBio and calls SalvarDados; failures end
 * as message boxes rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace BriraTro
{
    static class Program
    {
        private static Template digital = new Template();

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                digital.listInner = new List<int>();
                // Expected order is a language number, a database path with * in place of spaces,
                // a password, the user card, then any number of integers for listInner; with no
                // arguments nothing runs, and with one to three the indexing throws into the catch
                // below.
                if (args.Count() > 0)
                {

                    Utils.idioma = Convert.ToInt32(args[0]);

                    digital.banco = args[1].Replace("*", " ");

                    digital.senha = args[2];

                    digital.usuario = args[3];

                    for (int index = 4; index < args.Count(); index++)
                    {
                        digital.listInner.Add(Convert.ToInt32(args[index]));
                    }

                    CapturarDigital();
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show("Erro " + ex.Message);
            }
        }

        private static void CapturarDigital()
        {
            try
            {
                digital.Template1 = LeitoLM.CapturarBio();
                MessageBox.Show(Utils.ResolveResString(1));
                digital.Template2 = LeitoLM.CapturarBio();

                digital.SalvarDados();
                MessageBox.Show(Utils.ResolveResString(2));
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
