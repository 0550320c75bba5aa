/*
 * Connects a listener for numbered Inner units to client code, serving both COM clients and .NET
 * subscribers. Callers start and stop the listener with InitComm and FinishComm, and send or read
 * data through methods that forward to the shared static Servidor. The Raise methods turn unit
 * notifications into events. Each one fires the public EventHandler event when it has subscribers,
 * and otherwise fires the matching private delegate event. DataJava and TicketJava fire in
 * addition to those. Handler exceptions are logged through Utils.GravarErros and not rethrown, and
 * one static mutex serializes Ack, Data and Ticket delivery.
 */
namespace Brimeno.Inner.Interface
{
    using System;
    using System.Net.Sockets;
    using System.Runtime.InteropServices;
    using System.Threading;
    using Brimeno.Inner.Comunicacao;
    using Brimeno.Inner.Constantes;

    /// <summary>
    /// With ClassInterfaceType.None, COM clients see only the implemented IInner interface, and
    /// ComSourceInterfaces lets them sink events through IEventos.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), ComVisible(true), ComSourceInterfaces(typeof(IEventos))]
    public class InnerInterface : IInner
    {
        /// <summary>
        /// Delegate-typed events for COM and Java-style sinks. Each Raise method uses one of these
        /// only when the matching public EventHandler event has no subscribers. DataJava and
        /// TicketJava are the exception and are checked regardless.
        /// </summary>
        private event DelAck Ack;
        private event DelConnected Connected;
        private event DelData Data;
        private event DelDisconnected Disconnected;
        private event DelNack Nack;
        private event DelTicket Ticket;
        private event DelTicketJava TicketJava;
        private event DelTimeout Timeout;
        private event DelDataJava DataJava;

        /// <summary>
        /// Public .NET events; when subscribed, they take precedence over the delegate event of the
        /// same purpose.
        /// </summary>
        public event EventHandler<Connected> OnConnected;
        public event EventHandler<Disconnected> OnDisconnected;
        public event EventHandler<Ack> OnAck;
        public event EventHandler<Nack> OnNack;
        public event EventHandler<Data> OnData;
        public event EventHandler<TimeoutInner> OnTimeout;
        public event EventHandler<Ticket> OnTicket;

        public delegate void DelAck([In] ref int numeroInner, [In] ref byte comando);

        public delegate void DelConnected([In] ref int numeroInner);

        public delegate void DelData([In] ref int numeroInner, [In] ref byte comando, [In] ref byte[] pacote);

        public delegate void DelDataJava([In] ref int numeroInner, [In] ref byte comando, [In] ref string pacote);

        public delegate void DelDisconnected([In] ref int numeroInner);

        public delegate void DelNack([In] ref int numeroInner, [In] ref byte comando);

        /// <summary>
        /// [In, Out] lets a sink change enviaAck, and that value flows back to the caller of
        /// RaiseTicket through its ref respondeuAck.
        /// </summary>
        public delegate void DelTicket([In, Out] ref int numeroInner, [In, Out] ref byte[] pacote, [In, Out] ref bool enviaAck);

        /// <summary>
        /// Same as DelTicket, but the packet arrives as BitConverter.ToString text, for example
        /// "0A-FF" for the bytes 0x0A and 0xFF.
        /// </summary>
        public delegate void DelTicketJava([In, Out] ref int numeroInner, [In, Out] ref string pacote, [In, Out] ref bool enviaAck);

        public delegate void DelTimeout([In] ref int numeroInner, [In] ref byte comando);

        /// <summary>
        /// Static, so every instance shares it. It is created unowned, and because a Mutex can be
        /// reacquired by the thread already holding it, a handler that raises another locked event
        /// on the same thread does not block itself.
        /// </summary>
        private static Mutex mutex = new Mutex(false);

        /// <summary>
        /// Static and replaced by every constructor call, so all instances forward to the listener
        /// that was created most recently.
        /// </summary>
        public static InnerListener Servidor { get; set; }

        /// <summary>
        /// Set at construction from the configuration's TimeoutCount.
        /// </summary>
        public int TimeoutDelay { get; set; }

        /// <summary>
        /// Every ticket raised through this instance, kept for ReceiveDataNoResponse.
        /// </summary>
        private CollectionClients bilhetes = new CollectionClients();

        public void RaiseAck(int numeroInner, byte comando)
        {
            try
            {
                // The mutex is held while handlers run, so another thread calling RaiseAck,
                // RaiseData or RaiseTicket waits until these handlers return; the finally block
                // releases it even when a handler throws.
                mutex.WaitOne();
                if (this.OnAck != null)
                {
                    Ack args = new Ack(numeroInner, comando);
                    this.OnAck(this, args);
                }
                else if (this.Ack != null)
                {
                    this.Ack(ref numeroInner, ref comando);
                }
            }
            catch (COMException e)
            {
                Utils.GravarErros(e);
            }
            catch (Exception ext)
            {
                Utils.GravarErros(ext);
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }

        public void RaiseNack(int numeroInner, byte comando)
        {
            try
            {
                // Unlike RaiseAck, Nack delivery does not take the mutex, so it can overlap with
                // events on other threads.
                if (this.OnNack != null)
                {
                    Nack args = new Nack(numeroInner, comando);
                    this.OnNack(this, args);
                }
                else if (this.Nack != null)
                {
                    this.Nack(ref numeroInner, ref comando);
                }
            }
            catch (COMException e)
            {
                Utils.GravarErros(e);
            }
            catch (Exception ext)
            {
                Utils.GravarErros(ext);
            }
        }

        public void RaiseConnected(int numeroInner, Socket cliente)
        {
            try
            {
                // Events fire only when the listener identifies a client under this number;
                // otherwise the connection is reported to no subscriber.
                if (Servidor.IdentificarCliente(numeroInner))
                {
                    if (this.OnConnected != null)
                    {
                        Connected args = new Connected(numeroInner, cliente);
                        this.OnConnected(this, args);
                    }
                    else if (this.Connected != null)
                    {
                        this.Connected(ref numeroInner);
                    }
                }
            }
            catch (COMException e)
            {
                Utils.GravarErros(e);
            }
            catch (Exception ext)
            {
                Utils.GravarErros(ext);
            }
        }

        public void RaiseData(int numeroInner, byte comando, byte[] pacote)
        {
            try
            {
                mutex.WaitOne();
                // DataJava is checked on its own, so a Java sink and a .NET or COM sink can both
                // receive the same packet.
                if (this.DataJava != null)
                {
                    string sPacote = "";
                    // A null packet reaches DataJava as an empty string, while OnData and the Data
                    // delegate receive the null array unchanged.
                    if (pacote != null)
                    {
                        sPacote = BitConverter.ToString(pacote);
                    }
                    this.DataJava(ref numeroInner, ref comando, ref sPacote);
                }
                if (this.OnData != null)
                {
                    Data args = new Data(numeroInner, comando, pacote);
                    this.OnData(this, args);
                }
                else if (this.Data != null)
                {
                    this.Data(ref numeroInner, ref comando, ref pacote);
                }
            }
            catch (COMException e)
            {
                Utils.GravarErros(e);
            }
            catch (Exception ext)
            {
                Utils.GravarErros(ext);
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }

        public void RaiseDisconnected(int numerInner)
        {
            try
            {
                // Cleanup runs before the check below, so the connection is torn down even for
                // INNER_INVALIDO, for which no event is raised.
                RemoverConexoes(numerInner);

                if (numerInner != Constante.INNER_INVALIDO)
                {
                    if (this.OnDisconnected != null)
                    {
                        Disconnected args = new Disconnected(numerInner);
                        this.OnDisconnected(this, args);
                    }
                    else if (this.Disconnected != null)
                    {
                        this.Disconnected(ref numerInner);
                    }
                }
            }
            catch (COMException e)
            {
                Utils.GravarErros(e);
            }
            catch (Exception ext)
            {
                Utils.GravarErros(ext);
            }
        }

        /// <summary>
        /// Looks the unit up in the shared Equipamento registry. If it has a current connection,
        /// this closes its socket with a zero timeout, calls Desconectar, and then clears
        /// InnerAtual, so a repeated disconnect for the same number does nothing. Failures are
        /// logged and swallowed, so RaiseDisconnected still goes on to raise its event.
        /// </summary>
        private static void RemoverConexoes(int numeroInner)
        {
            try
            {
                if (Equipamento.getInstanceInners().ContainsKey(numeroInner) && Equipamento.getInstanceInners()[numeroInner].InnerAtual != null)
                {
                    Equipamento.getInstanceInners()[numeroInner].InnerAtual.Cliente.Client.Close(0);
                    Equipamento.getInstanceInners()[numeroInner].InnerAtual.Desconectar();

                    Equipamento.getInstanceInners()[numeroInner].InnerAtual = null;
                }
            }
            catch (Exception e)
            {
                Utils.GravarErros(e);
            }
        }

        public void RaiseTimeout(int numeroInner, byte comando)
        {
            try
            {
                // Like RaiseNack, this runs without the mutex.
                if (this.OnTimeout != null)
                {
                    TimeoutInner args = new TimeoutInner(numeroInner, comando);
                    this.OnTimeout(this, args);
                }
                else if (this.Timeout != null)
                {
                    this.Timeout(ref numeroInner, ref comando);
                }
            }
            catch (COMException e)
            {
                Utils.GravarErros(e);
            }
            catch (Exception ext)
            {
                Utils.GravarErros(ext);
            }
        }

        public void RaiseTicket(int numeroInner, byte[] pacote, ref bool respondeuAck)
        {
            try
            {
                Thread.Sleep(2);

                mutex.WaitOne();
                // The packet is stored under this unit's number before any handler runs, so it is
                // available to ReceiveDataNoResponse even when no sink is subscribed.
                bilhetes.Item(numeroInner).Guardar(numeroInner, pacote);

                // TicketJava runs first and may change respondeuAck; that value becomes the
                // starting RespondeuAck seen by OnTicket or the Ticket delegate.
                if (this.TicketJava != null)
                {
                    string sPacote = BitConverter.ToString(pacote);
                    this.TicketJava(ref numeroInner, ref sPacote, ref respondeuAck);
                }
                if (this.OnTicket != null)
                {
                    // The .NET handler's RespondeuAck is read back, as the ref callbacks return theirs.
                    Ticket args = new Ticket(numeroInner, pacote, respondeuAck);
                    this.OnTicket(this, args);
                    respondeuAck = args.RespondeuAck;
                }
                else if (this.Ticket != null)
                {
                    // Through its ref parameters the COM sink can also replace numeroInner and
                    // pacote locally, but only respondeuAck reaches the caller.
                    this.Ticket(ref numeroInner, ref pacote, ref respondeuAck);
                }
            }
            catch (COMException e)
            {
                Utils.GravarErros(e);
            }
            catch (Exception ext)
            {
                Utils.GravarErros(ext);
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }

        public InnerInterface()
        {
            // Each construction replaces the shared listener and registers this instance with
            // Equipamento.
            Servidor = new InnerListener();
            this.TimeoutDelay = Equipamento.getInstanceConfiguracao().TimeoutCount;
            Equipamento.setInstanceInnerInterface(this);
        }

        ~InnerInterface()
        {
        }

        public bool InitComm(int porta)
        {
            // Returns the listener's result for starting communication on the given port.
            return Servidor.IniciarComunicacao(porta);
        }

        public bool InitComm()
        {
            // Same as InitComm(porta), using port 3570.
            return Servidor.IniciarComunicacao(3570);
        }

        public bool FinishComm()
        {
            return Servidor.FinalizarComunicacao();
        }

        public bool SendData(int numeroInner, byte comando, ref  byte[] pacote, byte numeroPacote)
        {
            // This method never reassigns pacote, so the caller's array reference stays as it was.
            return Servidor.SendData(numeroInner, comando, pacote, numeroPacote);
        }

        public bool SendData(int numeroInner, byte comando, ref byte[] pacote)
        {
            return Servidor.SendData(numeroInner, comando, pacote);
        }

        public bool SendResponse(int numeroInner, byte resposta)
        {
            // Sends resposta to the listener together with the fixed byte 230.
            return Servidor.SendResponse(numeroInner, 230, resposta);
        }

        public bool ReceiveData(int numeroInner, byte comando, int tamanhoResposta)
        {
            return Servidor.ReceiveData(numeroInner, comando, tamanhoResposta);
        }

        public bool Conectado(int numeroInner)
        {
            return Servidor.Conectado(numeroInner);
        }

        public bool ReceiveData(int numeroInner, byte comando, int tamanhoResposta, byte[] pacote)
        {
            return Servidor.ReceiveData(numeroInner, comando, tamanhoResposta, pacote);
        }

        public bool ReceiveDataNoResponse(int numeroInner, byte bytCommand, ref byte[] pacote, int tamanhoResposta)
        {
            // Reads from the tickets stored by RaiseTicket, not from the listener. Returns
            // Retirar's result and may set pacote through the ref.
            return bilhetes.Item(numeroInner).Retirar(bytCommand, ref pacote);
        }

        public bool RemoverConexao(int inner)
        {
            // Removal is left to the listener; unlike RemoverConexoes, nothing in the Equipamento
            // registry is changed here.
            return Servidor.RemoverConexao(inner);
        }
    }
}
