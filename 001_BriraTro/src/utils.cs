/*
 * Looks up localized message strings by number in one of the resource sets chosen by idioma, which
 * Program sets from its first argument and which defaults to 1.
 */
using System;
using System.Text;
using System.Resources;

namespace BriraTro
{
    class Utils
    {
        public static int idioma = 1;

        public static string ResolveResString(int id)
        {
            try
            {
                ResourceManager rm = null;

                // 0 selects PT, 1 SPN, 2 ENG and 4 FRA; 3 and any other value fall back to PT.
                switch (idioma)
                {
                    case 0:
                        {
                            rm = Properties.PT.ResourceManager;
                            break;
                        }
                    
                    case 1:
                        {
                            rm = Properties.SPN.ResourceManager;
                            break;
                        }
                    case 2:
                        {
                            rm = Properties.ENG.ResourceManager;
                            break;
                        }
                    case 4:
                        {
                            rm = Properties.FRA.ResourceManager;
                            break;
                        }
                    default:
                        {
                            rm = Properties.PT.ResourceManager;
                            break;
                        }



                }

                try
                {
                    // Keys are "A" plus the id in three digits, so id 3 reads A003, and literal
                    // backslash-n sequences in the resource become line breaks. A missing key
                    // makes GetString return null, so Replace throws and the catch returns the
                    // fallback text.
                    string retorno = rm.GetString("A" + string.Format("{0:D3}", id)).Replace ("\\n", "\n");
                    
                    return retorno;
                }
                catch(Exception ex)
                {
                    Console.WriteLine(ex.StackTrace);
                    return "Não Traduzido";
                }

                
                
            }
            catch
            {
                return "Não Traduzido";
            }
        }
    }
}
