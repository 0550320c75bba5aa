/*
 * Wraps one shared InnerIPListener so callers can start and stop the Inner IP server, send packets
 * and responses, and receive network activity as .NET events. The constructor replaces the static
 * listener and registers the new instance with Equipamento, so the most recently built instance is
 * the one in use. Each Raise method builds the matching EventosIP argument and invokes its event
 * inside a try/catch, so a failing handler is logged through Utils.GravarErros instead of reaching
 * the caller. Tickets are stored per IP before OnTicket fires, and ReceiveDataNoResponse later
 * takes them from that store without touching the network.
 */
using System;
using Brimeno.Inner.Comunicacao;

namespace Brimeno.Inner.Interface
{
    public class InnerIPInterface : IInnerIP
    {
        #region Fields

        // Fields -------------------------------------------

        private static InnerIPListener servidor;
        /// <summary>
        /// Starts from the configuration's TimeoutCount when the instance is built, and can be
        /// changed afterwards through TimeoutDelay.
        /// </summary>
        private Int32 timeoutDelay;
        /// <summary>
        /// Every ticket raised through this instance, by IP, kept for ReceiveDataNoResponse.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, ListasRegistrosClient> bilhetes = new System.Collections.Generic.Dictionary<string, ListasRegistrosClient>();

        #endregion

        #region Properties

        public static InnerIPListener Servidor
        {
            get { return InnerIPInterface.servidor; }
            set { InnerIPInterface.servidor = value; }
        }

        public Int32 TimeoutDelay
        {
            get { return timeoutDelay; }
            set { timeoutDelay = value; }
        }

        #endregion

        #region Metodos

        // Construtores ------------------------------------------------------------

        public InnerIPInterface()
        {
            // Order matters here: the listener is replaced first, then the timeout is read, and
            // only then is this instance registered with Equipamento.
            Servidor = new InnerIPListener();
            this.timeoutDelay = Equipamento.getInstanceConfiguracao().TimeoutCount;
            Equipamento.setInstanceInnerInterfaceIP(this);
        }

        ~InnerIPInterface()
        {
        }

       
        /// <summary>
        /// Inicia o serviço de comunicacao do Inner IP
        /// </summary>
        /// <param name="porta">porta para comunicacao</param>
        /// <returns>Inicializar IP com sucesso True / False</returns>
        public bool InitComm(int porta)
        {
            return Servidor.IniciarComunicacao(porta);
        }
        public bool InitComm()
        {
            // With no port given, the server listens on port 3570.
            return Servidor.IniciarComunicacao(3570);
        }
        public bool FinishComm()
        {
            return Servidor.FinalizarComunicacao();
        }


        // Metodo de envio de dados pelo inner.
        public bool SendData(string ipInner, byte comando, ref byte[] pacote, byte numeroPacote)
        {
            // The listener gets the caller's array, and this method never assigns pacote a new
            // array, so the ref only passes the caller's own array along.
            return Servidor.SendData(ipInner, comando, pacote, numeroPacote);
        }

        public bool SendData(string ipInner, byte comando, ref byte[] pacote)
        {
            return Servidor.SendData(ipInner, comando, pacote);
        }

        public bool SendResponse(string ip, byte resposta)
        {
            // Every response goes out with command byte 230 and the caller's byte as the payload.
            return Servidor.SendResponse(ip, 230, resposta);
        }

        public bool ReceiveData(string ip, byte comando, int tamanhoResposta)
        {
            return Servidor.ReceiveData(ip, comando, tamanhoResposta);

        }

        public void RaiseAck(string ip, byte comando)
        {
            try
            {
                // With no subscribers the event is skipped, and no argument object is created.
                if (OnAck != null)
                {
                    Brimeno.Inner.EventosIP.AckIP e = new Brimeno.Inner.EventosIP.AckIP(ip, comando);
                    OnAck(this, e);
                }
            }
            catch (System.Runtime.InteropServices.COMException exception)
            {
                Utils.GravarErros(exception);
            }
            catch (Exception e)
            {
                Utils.GravarErros(e);
            }
        }

        public void RaiseData(string ip, byte comando, byte[] pacote)
        {
            try
            {
                if (OnData != null)
                {
                    Brimeno.Inner.EventosIP.DataIP e = new Brimeno.Inner.EventosIP.DataIP(ip, comando, pacote);
                    OnData(this, e);
                }
            }
            catch (System.Runtime.InteropServices.COMException exception)
            {
                Utils.GravarErros(exception);
            }
            catch (Exception e)
            {
                Utils.GravarErros(e);
            }
        }

        public void RaiseNack(string ip, byte comando)
        {
            try
            {
                if (OnNack != null)
                {
                    Brimeno.Inner.EventosIP.NackIP e = new Brimeno.Inner.EventosIP.NackIP(ip, comando);
                    OnNack(this, e);
                }
            }
            catch (System.Runtime.InteropServices.COMException exception)
            {
                Utils.GravarErros(exception);
            }
            catch (Exception e)
            {
                Utils.GravarErros(e);
            }
        }

        public void RaiseConnected(string ip, System.Net.Sockets.Socket cliente)
        {
            try
            {
                // OnConnected fires only when the listener's IdentificarCliente accepts the IP;
                // otherwise the connection is dropped with no event. This reads the static field
                // directly, which is the same object as Servidor.
                if (servidor.IdentificarCliente(ip))
                {
                    if (OnConnected != null)
                    {
                        Brimeno.Inner.EventosIP.ConectedIP e = new Brimeno.Inner.EventosIP.ConectedIP(ip, cliente);
                        OnConnected(this, e);
                    }
                }
            }
            catch (System.Runtime.InteropServices.COMException exception)
            {
                Utils.GravarErros(exception);
            }
            catch (Exception e)
            {
                Utils.GravarErros(e);
           }
        }

        public void RaiseDisconnected(string ip)
        {

            try
            {
                // The stored connection is closed and cleared before OnDisconnected runs, so
                // handlers no longer find an InnerAtual for this IP.
                RemoverConexoes(ip);

                if (OnDisconnected != null)
                {
                    Brimeno.Inner.EventosIP.DisconnectedIP e = new Brimeno.Inner.EventosIP.DisconnectedIP(ip);
                    OnDisconnected(this, e);
                }
            }
            catch (System.Runtime.InteropServices.COMException exception)
            {
                Utils.GravarErros(exception);
            }
            catch (Exception e)
            {
                Utils.GravarErros(e);
            }
        }

        /// <summary>
        /// Does nothing if Equipamento has no entry for the IP or the entry has no current Inner.
        /// Shutdown is called only on a socket that is still connected, but Close(0) always runs.
        /// Desconectar follows, and InnerAtual is set to null last. Any exception is written to the
        /// log instead of being raised.
        /// </summary>
        private static void RemoverConexoes(String ip)
        {
            try
            {
                if (Equipamento.getInstanceInnersIP().ContainsKey(ip) && Equipamento.getInstanceInnersIP()[ip].InnerAtual != null)
                {
                    if (Equipamento.getInstanceInnersIP()[ip].InnerAtual.Cliente.Client.Connected)
                        Equipamento.getInstanceInnersIP()[ip].InnerAtual.Cliente.Client.Shutdown(System.Net.Sockets.SocketShutdown.Both);
                    Equipamento.getInstanceInnersIP()[ip].InnerAtual.Cliente.Client.Close(0);
                    Equipamento.getInstanceInnersIP()[ip].InnerAtual.Desconectar();
                    Equipamento.getInstanceInnersIP()[ip].InnerAtual = null;

                }
            }
            catch (Exception e)
            {
                Utils.GravarLogs("Erro em FRemoverConexoes Ip -> " + ip + " Erro: " + e.Message);
            }
        }
        public void RaiseTimeout(string ip, byte comando)
        {
            try
            {
                if (OnTimeout != null)
                {
                    Brimeno.Inner.EventosIP.TimeoutInnerIP e = new Brimeno.Inner.EventosIP.TimeoutInnerIP(ip, comando);
                    OnTimeout(this, e);
                }
            }
            catch (System.Runtime.InteropServices.COMException exception)
            {
                Utils.GravarErros(exception);
            }
            catch (Exception e)
            {
                Utils.GravarErros(e);
            }
        }
        public void RaiseTicket(string ip, byte[] pacote, ref bool respondeuAck)
        {
            try
            {
                // The packet is stored under key 0 before the event check, so the ticket is kept
                // even when no handler is attached.
                Bilhetes(ip).Guardar(0, pacote);
                if (OnTicket != null)
                {
                    // The caller's respondeuAck is passed in and read back from the argument, so a
                    // handler can change it. Without subscribers, or if the handler throws, it
                    // keeps the value the caller passed in.
                    Brimeno.Inner.EventosIP.TicketIP e = new Brimeno.Inner.EventosIP.TicketIP(ip, pacote, respondeuAck);
                    OnTicket(this, e);
                    respondeuAck = e.RespondeuAck;
                }
            }
            catch (System.Runtime.InteropServices.COMException exception)
            {
                Utils.GravarErros(exception);
            }
            catch (Exception e)
            {
                Utils.GravarErros(e);
            }
        }

        /// <summary>
        /// Gets the ticket list for an IP, creating it on first use. The lock keeps two threads
        /// from adding the same IP at once, so each IP always maps to a single list.
        /// </summary>
        private ListasRegistrosClient Bilhetes(string ip)
        {
            lock (bilhetes)
            {
                if (!bilhetes.ContainsKey(ip))
                    bilhetes.Add(ip, new ListasRegistrosClient());
                return bilhetes[ip];
            }
        }

        public bool ReceiveDataNoResponse(string ipInner, byte bytCommand, ref byte[] pacote, int tamanhoResposta)
        {
            // Reads no socket and waits for nothing. It only asks the per-IP store for an entry
            // under bytCommand, and the result is whatever Retirar returns.
            return Bilhetes(ipInner).Retirar(bytCommand, ref pacote);
        }

        public bool RemoverConexao(string ipInner)
        {
            // Only asks the listener to close the connection. Unlike RaiseDisconnected, it leaves
            // Equipamento's entry alone and raises no event here.
            return Servidor.FecharConexao(ipInner);

        }

        #endregion Metodos


        #region Eventos

        /// <summary>
        /// Each event is invoked only from its Raise method, after a null check and inside a
        /// try/catch, so exceptions from handlers are logged and never reach the code that raised
        /// them.
        /// </summary>
        public event System.EventHandler<Brimeno.Inner.EventosIP.ConectedIP> OnConnected;
        public event System.EventHandler<Brimeno.Inner.EventosIP.DisconnectedIP> OnDisconnected;
        public event System.EventHandler<Brimeno.Inner.EventosIP.AckIP> OnAck;
        public event System.EventHandler<Brimeno.Inner.EventosIP.NackIP> OnNack;
        public event System.EventHandler<Brimeno.Inner.EventosIP.DataIP> OnData;
        public event System.EventHandler<Brimeno.Inner.EventosIP.TimeoutInnerIP> OnTimeout;
        public event System.EventHandler<Brimeno.Inner.EventosIP.TicketIP> OnTicket;


        #endregion Eventos
    }
}
