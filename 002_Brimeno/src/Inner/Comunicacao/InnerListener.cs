/*
 * Runs the TCP server that terminals connect to and routes per-terminal calls to the InnerClient
 * registered for that number. IniciarComunicacao opens the listener and starts a background thread
 * running IniciarListening, which loops on BeginAcceptTcpClient. ThreadReceberConexoes wraps each
 * accepted connection in an InnerClient with a log observer. The listener, the last client and the
 * running flag are static, so all instances share them. FinalizarComunicacao stops the listener,
 * then closes every registered terminal socket, raises a disconnect for each and empties the
 * registry in Equipamento.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Threading;

namespace Brimeno.Inner.Comunicacao
{
    public class InnerListener
    {
        #region Campos de Dados

        /// <summary>
        /// Being static, one listener is shared by all instances; it is null after PararServidor.
        /// </summary>
        private static TcpListener servidor;
        /// <summary>
        /// Each accepted connection overwrites this field, so it holds only the most recent client.
        /// </summary>
        private static TcpClient cliente;
        private IAsyncResult resultado;
        /// <summary>
        /// Guards against a second start and drives the accept loop; PararServidor sets it back to
        /// false.
        /// </summary>
        private static Boolean isConectado = false;
        private AsyncCallback callback;

        #endregion

        #region Métodos Publicos

        /// <summary>
        /// This call has no try, so an unknown terminal number throws KeyNotFoundException to the
        /// caller.
        /// </summary>
        public bool IdentificarCliente(Int32 numeroInner)
        {
            return Equipamento.getInstanceInners()[numeroInner].InnerAtual.AdicionarCliente(numeroInner);
        }

        public void IniciarListening(Int32 porta)
        {
            try
            {
                while (isConectado)
                {
                    //Espera conexão de um cliente
                    callback = new AsyncCallback(ThreadReceberConexoes);

                    // The listener itself is passed as state so the callback can end the accept.
                    // WaitOne blocks until that accept completes, so at most one accept is pending
                    // at a time.
                    resultado = servidor.BeginAcceptTcpClient(callback, servidor);
                    resultado.AsyncWaitHandle.WaitOne();

                    System.Windows.Forms.Application.DoEvents();
                }
                return;
            }
            catch (ObjectDisposedException)
            {
                // Disposed-object or socket errors from a closed listener end the loop quietly;
                // other errors are rethrown on the background thread.
                return;
            }
            catch (SocketException)
            {
                return;
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        //Inicia inet
        public Boolean IniciarComunicacao(Int32 porta)
        {
            ThreadStart inicio;
            try
            {
                // A second call while already listening returns false and leaves the running
                // listener alone.
                if (isConectado)
                {
                    return false;
                }

                // IPAddress.Any listens on every local interface.
                servidor = new TcpListener(IPAddress.Any, porta);

                servidor.Server.NoDelay = true;
                servidor.Start();
                isConectado = true;

                //Espera conexões de clientes
                inicio = new ThreadStart(() => this.IniciarListening(porta));
                // IsBackground lets the process exit without waiting on the accept loop.
                new Thread(inicio) { IsBackground = true }.Start();

                return true;
            }
            catch (SocketException err)
            {
                // Socket errors, such as a port already in use, are written only to the console,
                // while other errors go to Utils.GravarErros. Both paths leave the flag false.
                Console.Write(err.Message);
                isConectado = false;
                return false;
            }
            catch (Exception erro)
            {
                Utils.GravarErros(erro);
                isConectado = false;
                return false;
            }
        }

        //Recebe as conexões dos clientes
        public void ThreadReceberConexoes(IAsyncResult conexao)
        {
            try
            {
                // If PararServidor has nulled or unbound the listener, a late callback skips the
                // accept.
                if (servidor != null && servidor.Server != null && servidor.Server.IsBound)
                {
                    TcpListener t = (TcpListener)conexao.AsyncState;

                    //Aceita conexão do cliente
                    cliente = t.EndAcceptTcpClient(conexao);

                    //Inicia a thread de receber mensagens
                    InnerClient innerThreadCliente = new InnerClient(cliente);

                    //Attach do observer de logs
                    innerThreadCliente.AnexarObserver(new ObservarLog());
                }
            }
            catch (ObjectDisposedException)
            {
                return;
            }
            catch (Exception erro)
            {
                Utils.GravarErros(erro);
            }
        }

        //Finaliza o comunicação
        public Boolean FinalizarComunicacao()
        {
            try
            {
                // The listener is stopped before clients are disconnected, so new connections are
                // no longer accepted while the registry is being emptied.
                PararServidor();
                DispararDesconexao();

                return true;
            }
            catch (Exception erro)
            {
                Utils.GravarErros(erro);
                return false;
            }
        }
        #endregion

        private void DispararDesconexao()
        {
            try
            {
                List<Socket> list = new List<Socket>();
                List<int> listInner = new List<int>();

                // Numbers and sockets are gathered first and closed afterwards. Each entry has its
                // own try, so one faulty entry does not stop the rest.
                foreach (var inner in Equipamento.getInstanceInners())
                {
                    try
                    {
                        listInner.Add(inner.Key);
                        // An entry without InnerAtual still gets a disconnect event but has no
                        // socket closed.
                        if (Equipamento.getInstanceInners()[inner.Key].InnerAtual != null)
                        {
                            Equipamento.getInstanceInners()[inner.Key].InnerAtual.StatusConexao = false;

                            list.Add(Equipamento.getInstanceInners()[inner.Key].Cliente.Client);
                        }
                    }
                    catch (Exception erro)
                    {
                        Utils.GravarErros(erro);
                    }
                }                

                foreach (Socket s in list)
                {
                    // A timeout of 0 closes each socket without waiting.
                    s.Close(0);
                }

                foreach (int innerNum in listInner)
                {
                    Equipamento.getInstanceInnerInterface().RaiseDisconnected(innerNum);
                }
            }
            catch (Exception erro)
            {
                Utils.GravarErros(erro);
            }
            finally
            {
                // This runs in finally, so the registry is emptied even when a step above fails.
                Equipamento.getInstanceInners().Clear();
            }
        }

        #region Métodos de Serviços

        private void PararServidor()
        {
            try
            {
                // Clients are shut down before the listener socket itself is closed.
                if (servidor != null && servidor.Server != null && servidor.Server.Connected)
                {
                    FecharClients();
                    servidor.Server.Shutdown(System.Net.Sockets.SocketShutdown.Both);
                    servidor.Server.Close(1);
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
                // Clearing the flag lets the accept loop in IniciarListening end after its current
                // wait. The socket is closed and dropped whether or not the block above ran.
                isConectado = false;
                if (servidor != null)
                {
                    servidor.Server.Close(0);
                }
                servidor = null;
            }
        }

        private static void FecharClients()
        {
            try
            {
                // One try wraps the whole loop, so an exception on one client skips the clients
                // after it. Close(1) waits up to one second for pending data.
                foreach (var inner in Equipamento.getInstanceInners())
                {
                    inner.Value.Cliente.Client.Shutdown(System.Net.Sockets.SocketShutdown.Both);
                    inner.Value.Cliente.Client.Close(1);
                }
            }
            catch(Exception erro)
            {
                Utils.GravarErros(erro);
            }
        }

        public Boolean SendData(Int32 numeroInner, Byte comando, Byte[] pacote, Byte numeroPacote)
        {
            try
            {
                // This overload checks for the number first and returns false without logging; the
                // other overloads rely on the dictionary throwing.
                if (Equipamento.getInstanceInners().ContainsKey(numeroInner))
                {
                    return Equipamento.getInstanceInners()[numeroInner].InnerAtual.SendData(numeroInner, comando, pacote, numeroPacote);
                }
                else
                {
                    return false;
                }
            }
            catch (Exception erro)
            {
                Utils.GravarErros(erro);
                return false;
            }
        }

        public Boolean SendData(Int32 numeroInner, Byte comando, Byte[] pacote)
        {
            try
            {
                return Equipamento.getInstanceInners()[numeroInner].InnerAtual.SendData(numeroInner, comando, pacote);
            }
            catch (Exception erro)
            {
                // The logged message adds the command and the terminal number to the original
                // text.
                Exception exceptionNova = new Exception(erro.Message + " -> comando: " + comando + " -> Inner: " + numeroInner);
                
                Utils.GravarErros(exceptionNova);
                return false;
            }
        }

        public Boolean Conectado(Int32 numeroInner)
        {
            try
            {
                return Equipamento.getInstanceInners()[numeroInner].InnerAtual.Conectado(numeroInner);
            }
            catch (Exception erro)
            {
                Utils.GravarErros(erro);
                return false;
            }
        }

        public Boolean SendResponse(Int32 numeroInner, Byte comando, Byte dado)
        {
            try
            {
                return Equipamento.getInstanceInners()[numeroInner].InnerAtual.SendResponse(numeroInner, comando, dado);
            }
            catch (Exception erro)
            {
                Utils.GravarErros(erro);
                return false;
            }
        }

        public Boolean ReceiveData(Int32 numeroInner, Byte comando, Int32 tamanhoResposta)
        {
            try
            {
                return Equipamento.getInstanceInners()[numeroInner].InnerAtual.ReceiveData(numeroInner, comando, tamanhoResposta);
            }
            catch (KeyNotFoundException)
            {
                return false;
            }
            catch (Exception erro)
            {
                Utils.GravarErros(erro);
                return false;
            }
        }

        public Boolean ReceiveData(Int32 numeroInner, Byte comando, Int32 tamanhoResposta, Byte[] pacote)
        {
            try
            {
                return Equipamento.getInstanceInners()[numeroInner].InnerAtual.ReceiveData(numeroInner, comando, tamanhoResposta, pacote);
            }
            catch (KeyNotFoundException)
            {
                return false;
            }
            catch (Exception erro)
            {
                Utils.GravarErros(erro);
                return false;
            }
        }

        public Boolean RemoverConexao(Int32 numeroInner)
        {
            try
            {
                return Equipamento.getInstanceInners()[numeroInner].InnerAtual.PararComunicacaoID(numeroInner);
            }
            catch (KeyNotFoundException)
            {
                return false;
            }
            catch (Exception erro)
            {
                Utils.GravarErros(erro);
                return false;
            }
        }
        #endregion
    }
}
