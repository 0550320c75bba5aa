/*
 * Runs a TCP server that accepts inner connections and routes per-IP operations to the connection
 * objects in Equipamento's IP table. IniciarComunicacao starts the listener on every interface and
 * launches a background thread. That thread's IniciarListening loop issues one
 * BeginAcceptTcpClient at a time and blocks until it completes. ThreadReceberConexoes then
 * completes each accept under a lock and wraps the socket in an InnerClient with a log observer.
 * FinalizarComunicacao stops the server, marks every known inner as disconnected, raises a
 * disconnect for each one and clears the table. The send, receive and close methods look up the IP
 * and delegate to it.
 */
using System;
using System.Threading;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Collections.Generic;
using Brimeno.Inner.Estados;
using Brimeno.Inner.Interface;


namespace Brimeno.Inner.Comunicacao
{
    public class InnerIPListener
    {

        public event EventHandler<Connected> OnConnected;

        public event EventHandler<Disconnected> OnDisconnected;

        public event EventHandler<Ack> OnAck;

        public event EventHandler<Nack> OnNack;

        public event EventHandler<Data> OnData;

        public event EventHandler<TimeoutInner> OnTimeout;

        public event EventHandler<Ticket> OnTicket;

        readonly object balanceSocketLock = new object();


        /// <summary>
        /// Returns false for an IP not in the table. Otherwise it returns whatever AdicionarCliente
        /// reports for that entry's current inner.
        /// </summary>
        public bool IdentificarCliente(String ip)
        {
            if (!Equipamento.getInstanceInnersIP().ContainsKey(ip))
            {
                return false;
            }

            return Equipamento.getInstanceInnersIP()[ip].InnerAtual.AdicionarCliente(ip);
            
        }

        /// <summary>
        /// Loops while isConectado is true. Each pass starts one asynchronous accept, so only one
        /// accept is pending at a time. Closing the listener makes BeginAcceptTcpClient throw, and
        /// the empty catches below end the loop quietly.
        /// </summary>
        public void IniciarListening(int porta)
        {
            try
            {
                while (isConectado)
                {
                    callback = new AsyncCallback(ThreadReceberConexoes);
                    resultado = servidor.BeginAcceptTcpClient(callback, servidor);
                    // Blocks this thread until the pending accept completes.
                    resultado.AsyncWaitHandle.WaitOne();
                    // Pumps the Windows Forms message queue between accepts.
                    Application.DoEvents();
                }
            }
            catch (ObjectDisposedException)
            {

            }
            catch (SocketException)
            {

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// These fields are static, so the listener, the last client and the running flag are
        /// shared by every InnerIPListener instance.
        /// </summary>
        private static TcpListener servidor;

        private static TcpClient cliente;

        private IAsyncResult resultado;

        /// <summary>
        /// Set true once the listener starts and false in PararServidor. It both blocks a second
        /// start and ends the accept loop.
        /// </summary>
        private static bool isConectado;

        private AsyncCallback callback;

        public bool IniciarComunicacao(int porta)
        {
            try
            {
                // A second start while the server is running returns false and leaves the existing
                // listener untouched.
                if (isConectado)
                {
                    return false;
                }

                servidor = new TcpListener(IPAddress.Any, porta);
                servidor.Server.NoDelay = true;
                servidor.Start();
                isConectado = true;
                // The accept loop blocks, so it runs on a background thread, which does not keep
                // the process alive on exit.
                ThreadStart daStart = delegate { this.IniciarListening(porta); };
                new Thread(daStart) { IsBackground = true }.Start();
                return true;
            }
            catch (SocketException)
            {
                // If bind or start fails, the flag stays false, so a later call can try again.
                isConectado = false;
                return false;
            }
            catch (Exception ex)
            {
                Utils.GravarErros(ex);
                isConectado = false;
                return false;
            }
        }

       public  void ThreadReceberConexoes(IAsyncResult conexao)
        {
            try
            {
                // The lock makes accept callbacks run one at a time.
                lock (balanceSocketLock)
                {
                    
                    /*Só tratamos coneções caso exista um servidor válido e sesta aceitando
                    conexões. Isso é necessário caso o FinalizarComunicação seja disparado
                    enquanto o thread estiver aguardando coneções de clientes, impedindo um
                    ObjectDisposedException, já que o servidor.EndAcceptTcpClient retorna um
                    socket null, caso seja disposed. Esse if não implica em processamentos
                    adicionais já que ele só é executado quando há conexões e o while que
                    contém o BeginAcceptTcpClient é interrompido ao finalizar a comunicação*/
                    if (servidor != null && servidor.Server != null && servidor.Server.IsBound)
                    {
                        // Gets the listener back from AsyncState, which is where IniciarListening
                        // passed it.
                        TcpListener lis = (TcpListener)conexao.AsyncState;
                        cliente = lis.EndAcceptTcpClient(conexao);
                        // Every accepted socket gets its own InnerClient. The static cliente field
                        // keeps only the most recent socket.
                        InnerClient innerCliente = new InnerClient(cliente, true);
                        innerCliente.AnexarObserver(new ObservarLog());
                    }
                }
            }
            catch (ObjectDisposedException ex)
            {
                Utils.GravarErros(ex);
            }
            catch (Exception ex)
            {
                Utils.GravarErros(ex);
            }
        }

        /// <summary>
        /// Stops the server before raising the disconnects. Returns false only if either step
        /// throws, and that error is logged.
        /// </summary>
        public bool FinalizarComunicacao()
        {
            try
            {
                PararServidor();
                DispararDesconexao();
                return true;
            }
            catch (Exception ex)
            {
                Utils.GravarErros(ex);
                return false;
            }
        }

        /// <summary>
        /// Collects the keys first so that RaiseDisconnected runs outside the enumeration. A change
        /// to the table during the foreach would otherwise break it.
        /// </summary>
        private static void DispararDesconexao()
        {
            List<String> disconnectedInners = new List<string>();

            foreach (KeyValuePair<String, InnerClientConexao> inner in Equipamento.getInstanceInnersIP())
            {
                disconnectedInners.Add(inner.Key);
                // Entries without a current inner are still reported as disconnected but have no
                // status to reset.
                if (Equipamento.getInstanceInnersIP()[inner.Key].InnerAtual != null)
                {
                    Equipamento.getInstanceInnersIP()[inner.Key].InnerAtual.StatusConexao = false;
                }
            }

            foreach (String inner in disconnectedInners)
            {
                Equipamento.getInstanceInnerInterfaceIP().RaiseDisconnected(inner);
            }

            // The table is cleared only after every event has been raised, so handlers can still
            // look up their entries.
            Equipamento.getInstanceInnersIP().Clear();
            Console.WriteLine("DispararDesconexao");
        }

        /// <summary>
        /// Shutdown is attempted only on a connected socket, and its socket errors are ignored. The
        /// finally block always clears the flag, closes the socket with a one-second timeout and
        /// drops the reference, which stops the accept loop.
        /// </summary>
        private void PararServidor()
        {
            try
            {
                if (servidor != null && servidor.Server != null && servidor.Server.Connected)
                {
                    servidor.Server.Shutdown(SocketShutdown.Both);
                }
            }
            catch (SocketException)
            {

            }
            catch (InvalidOperationException)
            {

            }
            finally
            {
                isConectado = false;

                if (servidor != null)
                {
                    servidor.Server.Close(1);
                }

                servidor = null;
            }
        }

        /// <summary>
        /// Checks the IP first and returns false when it is absent. An exception from the inner's
        /// send is logged and reported as false.
        /// </summary>
        public bool SendData(String ip, Byte comando, Byte[] pacote, Byte numeroPacote)
        {
            try
            {
                if (Equipamento.getInstanceInnersIP().ContainsKey(ip))
                {
                    return Equipamento.getInstanceInnersIP()[ip].InnerAtual.SendData(ip, comando, pacote, numeroPacote);
                }

                return false;
            }
            catch (Exception ex)
            {
                Utils.GravarErros(ex);
                return false;
            }
        }

        /// <summary>
        /// There is no key check here. An unknown IP throws KeyNotFoundException, which is logged
        /// and returns false.
        /// </summary>
        public bool SendData(String ip, Byte comando, Byte[] pacote)
        {
            try
            {
                return Equipamento.getInstanceInnersIP()[ip].InnerAtual.SendData(ip, comando, pacote);
            }
            catch (Exception ex)
            {
                Utils.GravarErros(ex);
                return false;
            }
        }

        public bool SendResponse(String ip, Byte comando, Byte dado)
        {
            try
            {
                return Equipamento.getInstanceInnersIP()[ip].InnerAtual.SendResponse(ip, comando, dado);
            }
            catch (Exception ex)
            {
                Utils.GravarErros(ex);
                return false;
            }
        }

        /// <summary>
        /// An unknown IP returns false without logging. Any other error is logged.
        /// </summary>
        public bool ReceiveData(String ip, Byte comando, Int32 tamanhoResposta)
        {
            try
            {
                return Equipamento.getInstanceInnersIP()[ip].InnerAtual.ReceiveData(ip, comando, tamanhoResposta);
            }
            catch (KeyNotFoundException)
            {
                return false;
            }
            catch (Exception ex)
            {
                Utils.GravarErros(ex);
                return false;
            }
        }

        /// <summary>
        /// Same lookup rule as ReceiveData. An unknown IP returns false and is not logged.
        /// </summary>
        public bool FecharConexao(String ipInner)
        {
            try
            {
                return Equipamento.getInstanceInnersIP()[ipInner].InnerAtual.PararComunicacaoIP(ipInner);
            }
            catch (KeyNotFoundException)
            {
                return false;
            }
            catch (Exception ex)
            {
                Utils.GravarErros(ex);
                return false;
            }
        }
    }
}
