/*
 * Keeps process-wide shared objects behind static accessors: the connection tables keyed by device
 * number or by IP text, the two event dispatchers, the settings object and a list of device
 * numbers. Each getter creates its object on the first call and returns that same object
 * afterwards. The setters let callers replace either dispatcher. BilheteOnline raises tickets
 * through the dispatchers, and ObservarLog reads the log folder through getInstanceConfiguracao.
 */
using System.Collections.Generic;
using Brimeno.Inner.Interface;

namespace Brimeno.Inner.Comunicacao
{
    public class Equipamento
    {
        private static InnerInterface disparadorDeEventos;
        private static InnerIPInterface disparadorDeEventosIP;
        private static Configuracoes configuracao;
        private static IDictionary<int, InnerClientConexao> item = null;
        private static IDictionary<string, InnerClientConexao> itemIP = null;
        private static List<int> innersErroSocket = null;

        public static IDictionary<int, InnerClientConexao> getInstanceInners()
        {
            if (item == null)
            {
                item = new Dictionary<int, InnerClientConexao>();
            }
            return item;
        }

        public static IDictionary<string, InnerClientConexao> getInstanceInnersIP()
        {
            if (itemIP == null)
            {
                itemIP = new Dictionary<string, InnerClientConexao>();
            }
            return itemIP;
        }

        public static InnerInterface getInstanceInnerInterface()
        {
            if (disparadorDeEventos == null)
            {
                disparadorDeEventos = new InnerInterface();
            }
            return disparadorDeEventos;
        }

        public static InnerIPInterface getInstanceInnerInterfaceIP()
        {
            if (disparadorDeEventosIP == null)
            {
                disparadorDeEventosIP = new InnerIPInterface();
            }
            return disparadorDeEventosIP;
        }

        /// <summary>
        /// Every later getInstanceInnerInterface call sees the replacement, since all callers share
        /// this one field.
        /// </summary>
        public static void setInstanceInnerInterface(InnerInterface innerInterface)
        {
            disparadorDeEventos = innerInterface;
        }

        public static void setInstanceInnerInterfaceIP(InnerIPInterface innerInterface)
        {
            disparadorDeEventosIP = innerInterface;
        }

        public static Configuracoes getInstanceConfiguracao()
        {
            if (configuracao == null)
            {
                configuracao = new Configuracoes();
            }
            // Ler runs on every call, not only on creation, so each caller gets the registry's
            // current values at the cost of one registry read per call.
            configuracao.Ler();
            return configuracao;
        }

        public static List<int> getInstaceErrosSocket()
        {
            if (innersErroSocket == null)
            {
                innersErroSocket = new List<int>();
            }
            return innersErroSocket;
        }
    }
}
