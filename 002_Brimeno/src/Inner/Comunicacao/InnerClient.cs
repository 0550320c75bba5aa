/*
 * Manages one TCP connection to a terminal and keeps it registered in the shared dictionaries that
 * Equipamento exposes. The registry is keyed by terminal number through getInstanceInners, or by
 * remote IP through getInstanceInnersIP when comunicacaoIp is set. To send, a frame is built in
 * pacoteDados.BufferSaida, the registered entry's Estado is switched to Transmissao or Recepcao,
 * and the frame is written synchronously. Replies arrive through a chain of asynchronous reads
 * (EsperandoDados then RecebimentoCompleto), collect in pacotesJaLidos, and LerPacote cuts them
 * into replies that the registered Estado processes. Failures close sockets and raise disconnect
 * or timeout events, and every frame goes to the attached observers when logging is on.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Net.Sockets;
using Brimeno.Inner.Constantes;

namespace Brimeno.Inner.Comunicacao
{
    public class InnerClient
    {
        /// <summary>
        /// Taken around socket closes in RemoverConexaoNaoRespondida, FinalizarComunicacaoInner and
        /// PararComunicacaoID, so that for one instance those closes run one at a time on the timer
        /// and callback threads.
        /// </summary>
        private readonly Object balanceSocketLock = new Object();
        /// <summary>
        /// Serializes the send and receive-request methods, the registry updates and
        /// RecebimentoCompleto. A Mutex belongs to the thread that acquired it, so each WaitOne is
        /// matched by a ReleaseMutex in a finally on that same thread. The owning thread can
        /// re-enter it as long as every WaitOne has its own ReleaseMutex.
        /// </summary>
        private Mutex mutex = new Mutex();
        /// <summary>
        /// Only LerPacote locks on this, so two drains of pacotesJaLidos on one instance never
        /// overlap.
        /// </summary>
        private readonly Object balanceLock = new Object();

        /// <summary>
        /// While true, EsperandoDados keeps posting reads and RecebimentoCompleto processes what
        /// arrives. Desconectar and ParaComunicacao clear it, which ends the read chain at the next
        /// completion.
        /// </summary>
        private bool statusConexao;
        /// <summary>
        /// Frame builder. Each send or receive-request method reads BufferSaida item 0 and removes
        /// it in its finally, so the buffer does not keep stale frames between calls.
        /// </summary>
        private Interface.TratadorDeDados pacoteDados;
        private TcpClient cliente;
        /// <summary>
        /// One state object reused by every BeginReceive; its Pacotes array is replaced by a fresh
        /// 1024-byte array before each read.
        /// </summary>
        private PacoteTCPCliente pacoteCliente = new PacoteTCPCliente();
        /// <summary>
        /// Payload length of the last SendData, or 0 for a null payload; exposed for the state
        /// objects through TamanhoBytesEnviados.
        /// </summary>
        private long tamanhoBytesEnviados;
        /// <summary>
        /// Reply length asked for by the last ReceiveData; bytesResposta is resized to the same
        /// value.
        /// </summary>
        private long tamanhoBytesAReceber;
        private byte[] bytesResposta;
        /// <summary>
        /// Command of the last request that got through; GerarTimeout reports it with the timeout
        /// event.
        /// </summary>
        private byte comandoEsperado;
        private int porta;
        /// <summary>
        /// Key into getInstanceInners. The number constructor sets it to INNER_INVALIDO and the IP
        /// constructor sets it to 0.
        /// </summary>
        private int numeroInner;
        /// <summary>
        /// Receivers of every logged frame; NotificarObserver walks them in the order they were
        /// attached.
        /// </summary>
        private List<IObservarLog> geradorDeLogs = new List<IObservarLog>();
        /// <summary>
        /// Set at creation and on each accepted send; RemoverConexaoNaoRespondida and TratarFalha
        /// measure age from it.
        /// </summary>
        private DateTime dataUltimaTransmissao;
        /// <summary>
        /// Chooses which registry every lookup uses: by IP when true, by numeroInner when false.
        /// </summary>
        private bool comunicacaoIp = false;
        /// <summary>
        /// Kept in a field so the one-shot timer stays reachable until its callback runs.
        /// </summary>
        private System.Threading.Timer timeout;

        private string ip = "";
        /// <summary>
        /// Bytes read but not yet consumed. Reads are appended at the end by
        /// AdicionarDadosRecebidos, whole replies are cut from the front by
        /// RemoverDadosProcessados, and GerarTimeout empties it.
        /// </summary>
        private byte[] pacotesJaLidos = new byte[0];

        /// <summary>
        /// Changing this after construction makes every later lookup go to the other dictionary;
        /// the constructors store the connection in only one of them.
        /// </summary>
        public bool ComunicacaoIp
        {
            get
            {
                return this.comunicacaoIp;
            }
            set
            {
                this.comunicacaoIp = value;
            }
        }

        public string Ip
        {
            get
            {
                return ip;
            }
            set
            {
                ip = value;
            }
        }

        public int Porta
        {
            get
            {
                return porta;
            }
            set
            {
                porta = value;
            }
        }

        public bool StatusConexao
        {
            get
            {
                return statusConexao;
            }
            set
            {
                statusConexao = value;
            }
        }

        public int NumeroInner
        {
            get
            {
                return numeroInner;
            }
            set
            {
                numeroInner = value;
            }
        }

        public byte ComandoEsperado
        {
            get
            {
                return comandoEsperado;
            }
            set
            {
                comandoEsperado = value;
            }
        }

        public long TamanhoBytesEnviados
        {
            get
            {
                return tamanhoBytesEnviados;
            }
            set
            {
                tamanhoBytesEnviados = value;
            }
        }

        public long TamanhoBytesAReceber
        {
            get
            {
                return tamanhoBytesAReceber;
            }
            set
            {
                tamanhoBytesAReceber = value;
            }
        }

        public byte[] BytesResposta
        {
            get
            {
                return bytesResposta;
            }
            set
            {
                bytesResposta = value;
            }
        }

        public Interface.TratadorDeDados PacoteDados
        {
            get
            {
                return pacoteDados;
            }
            set
            {
                pacoteDados = value;
            }
        }

        public TcpClient Cliente
        {
            get
            {
                return cliente;
            }
            set
            {
                cliente = value;
            }
        }

        /// <summary>
        /// Public name for dataUltimaTransmissao; the number constructor sets it before
        /// registering, so the age check never reads an unset time.
        /// </summary>
        public DateTime DataAtualizado
        {
            get { return dataUltimaTransmissao; }
            set { dataUltimaTransmissao = value; }
        }

        /// <summary>
        /// This is a one-shot timer: the period 0 means it fires once after 10000 ms.
        /// </summary>
        private void IniciarTimerVerificacao()
        {
            // A Timer built with only a callback has an infinite due time and uses itself as the
            // state object, so nothing fires until Change is called.
            timeout =
                 new System.Threading.Timer(ValidarConexao);

            timeout.Change(10000, 0);
        }

        /// <summary>
        /// Runs on a thread-pool thread once the 10-second due time passes, apart from the receive
        /// callbacks.
        /// </summary>
        private void ValidarConexao(Object state)
        {
            RemoverConexaoNaoRespondida();
        }

        /// <summary>
        /// Replaces whatever is stored under ip with innerAtual and then raises Connected with the
        /// raw socket. Removing first means a reconnection from the same address takes over the key
        /// instead of making Add throw on a duplicate. Each of the two steps logs its own failure
        /// and carries on, so Connected is still raised if only the removal failed.
        /// </summary>
        private void AdicionarInnerIPConectado(InnerClientConexao innerAtual)
        {
            try
            {
                // Paired with EndCriticalRegion in the finally, so the host is told that an abort
                // here could affect other work for as long as the shared dictionary is being
                // changed.
                System.Threading.Thread.BeginCriticalRegion();

                mutex.WaitOne();

                try
                {
                    if (Equipamento.getInstanceInnersIP().ContainsKey(ip))
                        Equipamento.getInstanceInnersIP().Remove(ip);
                }
                catch (Exception ex)
                {
                    Utils.GravarLogs(ex + " Não Removeu " + ip);
                }

                try
                {
                    Equipamento.getInstanceInnersIP().Add(ip, innerAtual);
                }
                catch (Exception ex)
                {
                    Utils.GravarLogs(ex + " Não add " + ip);
                }


                // Raised while the mutex is still held, so a handler that calls back into this
                // instance from another thread waits until this method returns.
                Equipamento.getInstanceInnerInterfaceIP().RaiseConnected(ip, this.Cliente.Client);
            }
            catch (KeyNotFoundException ex)
            {
                Utils.GravarLogs(ex.Message + "KeyNotFoundException - AdicionarInnerIPConectado " + ip);
            }
            catch (Exception ex)
            {
                Utils.GravarLogs(ex + " AdicionarInnerIPConectado " + ip);
            }
            finally
            {
                System.Threading.Thread.EndCriticalRegion();

                mutex.ReleaseMutex();
            }
        }
        /// <summary>
        /// Replaces the entry under this.numeroInner with innerAtual. Every unidentified connection
        /// in number mode uses INNER_INVALIDO as its key, so a newer such connection replaces the
        /// entry of an older one. Unlike the inner removal, a failing Add is caught by the outer
        /// handlers.
        /// </summary>
        private void AdicionarInnerConectado(InnerClientConexao innerAtual)
        {
            try
            {
                mutex.WaitOne();

                try
                {
                    if (Equipamento.getInstanceInners().ContainsKey(this.numeroInner))
                        Equipamento.getInstanceInners().Remove(this.numeroInner);
                }
                catch (Exception ex)
                {
                    Utils.GravarLogs(ex + "Não removeu");
                }

                Equipamento.getInstanceInners().Add(this.numeroInner, innerAtual);
            }
            catch (KeyNotFoundException ex)
            {
                Utils.GravarLogs(ex.Message + "KeyNotFoundException - AdicionarInnerIPConectado");
            }
            catch (Exception ex)
            {
                Utils.GravarLogs(ex + "AdicionarInnerIPConectado");
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Order matters: the timestamp, flag and socket are set first, then the connection is
        /// registered under INNER_INVALIDO in state Criado, the 10-second check is armed, and the
        /// identification request is sent. That request also starts the read chain, because this
        /// constructor never calls EsperandoDados itself.
        /// </summary>
        public InnerClient(TcpClient pCliente)//InnerClient para ligar quando Iniciar sessãp do tep
        {
            // Set before the timer is armed, because RemoverConexaoNaoRespondida compares the
            // current time against this value.
            this.DataAtualizado = DateTime.Now;
            this.statusConexao = true;
            this.cliente = pCliente;
            pacoteDados = new Interface.TratadorDeDados();
            this.numeroInner = Constante.INNER_INVALIDO;
            InnerClientConexao innerAtual = new InnerClientConexao();
            // Fills ip and porta before registering, so the later log lines and observer records
            // carry the remote address.
            DefinirIpPorta(pCliente, innerAtual);
            innerAtual.Estado = Estados.Criado.getInstance();
            AdicionarInnerConectado(innerAtual);
            IniciarTimerVerificacao();
            // Registers a new entry under the same key in state AguardandoDefinicao, replacing the
            // Criado entry added just above. Neither entry has InnerAtual set, and
            // AdicionarCliente(int) fills one in once the terminal is identified.
            EnviaRequisicaoIdentificacao();
        }

        /// <summary>
        /// IP-mode setup: the connection is registered by address in state Pronto with InnerAtual
        /// pointing here, so sends can start at once, and reads begin without any identification
        /// request.
        /// </summary>
        public InnerClient(TcpClient pCliente, bool comunicacaoIP)//InnerClient para ligar quando Iniciar sessãp do tep
        {
            try
            {
                System.Threading.Thread.BeginCriticalRegion();

                this.comunicacaoIp = comunicacaoIP;
                this.statusConexao = true;
                this.cliente = pCliente;
                // These timeouts bound synchronous Send and Receive calls on the socket, so a
                // blocked Send in SendData gives up after 10 s.
                pCliente.ReceiveTimeout = 10000;
                pCliente.SendTimeout = 10000;
                pacoteDados = new Interface.TratadorDeDados();
                this.numeroInner = 0;
                InnerClientConexao innerAtual = new InnerClientConexao();
                DefinirIpPorta(pCliente, innerAtual);
                innerAtual.InnerAtual = this;
                innerAtual.Estado = Estados.Pronto.getInstance();
                AdicionarInnerIPConectado(innerAtual);
                IniciarTimerVerificacao();
                EsperandoDados();
                System.Threading.Thread.EndCriticalRegion();
            }
            catch (Exception ex)
            {
                Utils.GravarLogs(ex.Message + "\\r\\n" + (ex.StackTrace != null ? ex.StackTrace.ToString() : "") + "\\r\\nInner Client PCliente, ComunicacaoIP");
            }
        }

        /// <summary>
        /// Takes the remote address and port from the connected socket. If RemoteEndPoint is not an
        /// IPEndPoint, the as-cast yields null, the next line throws, and the error is only logged,
        /// so ip and porta keep their earlier values.
        /// </summary>
        private void DefinirIpPorta(TcpClient pCliente, InnerClientConexao innerAtual)
        {
            try
            {

                System.Net.IPEndPoint endpoint = pCliente.Client.RemoteEndPoint as System.Net.IPEndPoint;
                this.Ip = endpoint.Address.ToString();
                this.Porta = endpoint.Port;
                this.Cliente = pCliente;
                innerAtual.Cliente = pCliente;
            }
            catch (Exception e)
            {
                Utils.GravarLogs(e.Message + "\\r\\n Definir ip e Porta");
            }

        }

        /// <summary>
        /// Acts only on number-mode connections still at INNER_INVALIDO, meaning never identified.
        /// Such a connection is shut down when its age exceeds TimeOut216 seconds. The timer fires
        /// once at about 10 s, so with TimeOut216 = 5 the age of about 10 is over the limit and the
        /// socket closes. With TimeOut216 = 30 nothing happens and the check does not run again.
        /// </summary>
        private void RemoverConexaoNaoRespondida()
        {
            try
            {
                lock (balanceSocketLock)
                {
                    if (!this.comunicacaoIp &&
                        this.numeroInner == Constantes.Constante.INNER_INVALIDO)
                    {
                        // Math.Abs keeps the comparison meaningful if the clock moves backwards
                        // and the difference comes out negative.
                        if (Math.Abs(DateTime.Now.Subtract(this.DataAtualizado).TotalSeconds) >
                        Equipamento.getInstanceConfiguracao().TimeOut216)
                        {
                            // Shutdown and then Close with a zero timeout close without waiting
                            // for unsent data. The pending read then completes with an error,
                            // which RecebimentoCompleto handles.
                            cliente.Client.Shutdown(SocketShutdown.Both);
                            cliente.Client.Close(0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.GravarErros(ex);
            }
        }

        /// <summary>
        /// Called when a read completes after statusConexao was cleared; Disconnected is raised
        /// only if this number still has an entry.
        /// </summary>
        private void VerificarInnerOffLine()
        {
            try
            {
                if (Equipamento.getInstanceInners().ContainsKey(this.numeroInner))
                {
                    Equipamento.getInstanceInnerInterface().RaiseDisconnected(Convert.ToInt32(this.numeroInner));
                }
            }
            catch (Exception ex)
            {
                Utils.GravarErros(ex);
            }
        }

        /// <summary>
        /// Turns a stuck request into a timeout. The registered entry is looked up by mode, its
        /// owner's output buffer is cleared and its state set back to Pronto so the next send
        /// passes the Pronto check, and Timeout is raised with the last command. Any partial bytes
        /// collected so far are discarded. A missing key or a null InnerAtual throws, and
        /// TratarFalha swallows that.
        /// </summary>
        private void GerarTimeout()
        {
            InnerClientConexao conexao = this.comunicacaoIp ? Equipamento.getInstanceInnersIP()[this.ip] : Equipamento.getInstanceInners()[this.numeroInner];
            conexao.InnerAtual.pacoteDados.BufferSaida.Limpar();
            conexao.Estado = Estados.Pronto.getInstance();
            if (this.comunicacaoIp)
                Equipamento.getInstanceInnerInterfaceIP().RaiseTimeout(this.ip, this.comandoEsperado);
            else
                Equipamento.getInstanceInnerInterface().RaiseTimeout(Convert.ToInt32(this.numeroInner), this.comandoEsperado);
            this.pacotesJaLidos = new byte[0];
        }

        /// <summary>
        /// Trims the read buffer to the bytes actually read and appends them to pacotesJaLidos.
        /// Example: with 3 bytes already held and 4 bytes read, the accumulator grows to 7 and the
        /// new bytes are copied from offset 7 - 4 = 3. The trimmed read comes back to the caller.
        /// </summary>
        private byte[] AdicionarDadosRecebidos(byte[] pacotessRecebidos, int quantidadeBytesLidos)
        {
            Array.Resize(ref pacotessRecebidos, quantidadeBytesLidos);
            Array.Resize(ref this.pacotesJaLidos, this.pacotesJaLidos.Length + quantidadeBytesLidos);
            Array.Copy(pacotessRecebidos, 0, this.pacotesJaLidos, this.pacotesJaLidos.Length - quantidadeBytesLidos, quantidadeBytesLidos);
            return pacotessRecebidos;
        }

        /// <summary>
        /// The registered entry's Estado first gets the bytes through VerificaBilhete, and only
        /// when that returns false through ProcessarPacote. A missing registry key closes the
        /// connection. Any other exception propagates to RecebimentoCompleto's handlers.
        /// </summary>
        private void ProcessarPacote(byte[] pacotesRecebidos, Brimeno.Inner.TiposResposta.TipoRespostaAbstract tipoRecebido)
        {
            try
            {
                if (!this.comunicacaoIp)
                {
                    if (!Equipamento.getInstanceInners()[this.numeroInner].Estado.VerificaBilhete(pacotesRecebidos, this))
                    {
                        // Passing a local by ref means any reassignment made by the state object
                        // changes only this local, never the instance itself.
                        InnerClient thisInner = this;
                        Equipamento.getInstanceInners()[this.numeroInner].Estado.ProcessarPacote(pacotesRecebidos,
                                                                              ref thisInner,
                                                                              tipoRecebido);

                    }
                }
                else
                {
                    if (!Equipamento.getInstanceInnersIP()[this.ip].Estado.VerificaBilhete(pacotesRecebidos, this))
                    {
                        InnerClient thisInner = this;
                        Equipamento.getInstanceInnersIP()[this.ip].Estado.ProcessarPacote(pacotesRecebidos,
                                                                              ref thisInner,
                                                                              tipoRecebido);

                    }
                }
            }
            catch (KeyNotFoundException ex)
            {
                Utils.GravarLogs("Erro em Processar Pacote: " + ex.Message);
                FinalizarComunicacaoInner();
            }
        }

        /// <summary>
        /// Closes the socket registered under this IP in either mode, the socket under key -1 if it
        /// has one, and this instance's own socket. Registry entries are left in place. Closing
        /// makes any pending read on those sockets complete with an error.
        /// </summary>
        private void FinalizarComunicacaoInner()
        {
            try
            {
                lock (this.balanceSocketLock)
                {
                    if (Equipamento.getInstanceInnersIP().ContainsKey(this.Ip))
                    {
                        Equipamento.getInstanceInnersIP()[this.Ip].Cliente.Client.Close(0);
                    }

                    if (Equipamento.getInstanceInners().ContainsKey(-1) && Equipamento.getInstanceInners()[-1].Cliente != null)
                    {
                        Equipamento.getInstanceInners()[-1].Cliente.Client.Close(0);
                    }

                    this.cliente.Client.Close();
                }
            }
            catch (Exception ex)
            {
                Utils.GravarLogs("Erro em Finalizar Comunicação" + ex.Message);
            }

        }

        /// <summary>
        /// Drops the first pacotesRecebidos.Length bytes of the accumulator by reversing, shrinking
        /// and reversing again. Example: [A B C D E] with a 2-byte reply becomes [E D C B A], then
        /// [E D C], then [C D E]. When the reply is longer than the accumulator, nothing is
        /// removed.
        /// </summary>
        private void RemoverDadosProcessados(byte[] pacotesRecebidos)
        {
            if ((this.pacotesJaLidos.Length - pacotesRecebidos.Length) >= 0)
            {
                Array.Reverse(this.pacotesJaLidos);
                Array.Resize(ref this.pacotesJaLidos, this.pacotesJaLidos.Length - pacotesRecebidos.Length);
                Array.Reverse(this.pacotesJaLidos);
            }
        }

        /// <summary>
        /// Classifies the buffer by its first bytes: 06 06 00 is Ack, 15 15 00 is Nack, 00 07 01 06
        /// is LongAck, and anything else is data. A buffer too short for the checks throws
        /// IndexOutOfRange, which is caught and classed as data. LerPacote only calls this with at
        /// least 5 bytes, so that path does not arise there.
        /// </summary>
        private Brimeno.Inner.TiposResposta.TipoRespostaAbstract VerificarTipodeDados(byte[] pacote)
        {
            try
            {
                if (pacote[0] == 0x06 && pacote[1] == 0x06 && pacote[2] == 0x00)//formato ack
                {
                    return Brimeno.Inner.TiposResposta.TipoAck.getInstance();
                }

                if (pacote[0] == 0x15 && pacote[1] == 0x15 && pacote[2] == 0x00)//formato nack
                {
                    return Brimeno.Inner.TiposResposta.TipoNack.getInstance();
                }
                if (pacote[0] == 0x00 && pacote[1] == 0x07 && pacote[2] == 0x01 && pacote[3] == 0x06)//formato long Ack
                {
                    return Brimeno.Inner.TiposResposta.TipoLongAck.getInstance();
                }
                else//caso contrario o formato é padrao de pacote
                {
                    return Brimeno.Inner.TiposResposta.TipoDados.getInstance();
                }
            }
            catch
            {
                return Brimeno.Inner.TiposResposta.TipoDados.getInstance();
            }

        }

        /// <summary>
        /// Builds the reception frame for command 216 with length 23 and logs it. The connection is
        /// then re-registered in state AguardandoDefinicao with NoDelay on, so the small frame is
        /// not held back waiting to coalesce. The read chain is started and the frame is sent. The
        /// finally always drops BufferSaida item 0, even when the send failed.
        /// </summary>
        public bool EnviaRequisicaoIdentificacao()
        {
            try
            {
                pacoteDados.PreparandoDadosRecepcao(216, 23);
                NotificarObserver(pacoteDados.BufferSaida.Item(0), "E", DateTime.Now);
                InnerClientConexao innerAtual = new InnerClientConexao();
                innerAtual.Cliente = this.Cliente;
                innerAtual.Estado = Estados.AguardandoDefinicao.getInstance();
                innerAtual.Cliente.Client.NoDelay = true;
                this.AdicionarInnerConectado(innerAtual);
                cliente.Client.ReceiveTimeout = 3000;
                // SendTimeout bounds the synchronous Send below to 1 s; when it expires, the
                // SocketException handler treats the connection as failed.
                cliente.Client.SendTimeout = 1000;
                EsperandoDados();
                return Cliente.Client.Send(pacoteDados.BufferSaida.Item(0)) > 0;

            }
            catch (SocketException ex)
            {
                TratarFalhaDeConexao();
                Utils.GravarLogs("Erro em EnviarRequisicaoIdentificacao dados SocketException Comunicação " + ex.Message);
                return false;
            }
            catch (Exception ex)
            {
                this.TratarFalhaDeConexao();
                Utils.GravarErros(ex);
                return false;
            }
            finally
            {
                pacoteDados.BufferSaida.Remover(0);
            }
        }

        public bool AdicionarCliente(int numeroInner)
        {
            try
            {
                // Once identified, the entry this connection kept under INNER_INVALIDO goes, so that
                // closing that entry no longer reaches this terminal's socket.
                if (Equipamento.getInstanceInners().ContainsKey(Constante.INNER_INVALIDO) && Equipamento.getInstanceInners()[Constante.INNER_INVALIDO].Cliente == this.cliente)
                {
                    Equipamento.getInstanceInners().Remove(Constante.INNER_INVALIDO);
                }
                // When no entry exists for the number, a new one bound to this connection is
                // added. When an entry exists but has no InnerAtual, such as one left by
                // EnviaRequisicaoIdentificacao, it is replaced. An entry already owned by a
                // connection is left alone. If cliente is null and the key is missing, the else
                // branch's indexer throws and the method returns false.
                if (!Equipamento.getInstanceInners().ContainsKey(numeroInner) && this.cliente != null)
                {
                    InnerClientConexao innerAtual = new InnerClientConexao();
                    innerAtual.Cliente = this.cliente;
                    innerAtual.InnerAtual = this;
                    Equipamento.getInstanceInners().Add(numeroInner, innerAtual);
                }
                else
                {
                    if (Equipamento.getInstanceInners()[numeroInner].InnerAtual == null)
                    {
                        InnerClientConexao innerAtual = new InnerClientConexao();
                        innerAtual.Cliente = this.cliente;
                        innerAtual.InnerAtual = this;
                        Equipamento.getInstanceInners()[numeroInner] = innerAtual;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Utils.GravarLogs("AdicionarCliente " + numeroInner + " -> " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Adds an entry for ip only when none exists. An existing entry is kept even if it belongs
        /// to another socket, and the result is still true.
        /// </summary>
        public bool AdicionarCliente(string ip)
        {
            try
            {
                if (!Equipamento.getInstanceInnersIP().ContainsKey(ip) && this.cliente != null)
                {
                    InnerClientConexao innerAtual = new InnerClientConexao();
                    innerAtual.Cliente = this.cliente;
                    innerAtual.InnerAtual = this;
                    Equipamento.getInstanceInnersIP().Add(ip, innerAtual);
                }
                return true;
            }
            catch (Exception ex)
            {
                Utils.GravarLogs("AdicionarCliente " + ip + " -> " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Sends a command of at most 0xC7; higher commands go through ReceiveData. The registered
        /// entry must be connected and in Pronto. It is looked up by this.numeroInner, and the
        /// numeroInner argument only appears in the error log. On success the state becomes
        /// Transmissao, so later sends fail the Pronto check until something sets Pronto again.
        /// Example: comando 0xC8 fails the check and goes to TratarFalha with "FS".
        /// </summary>
        public bool SendData(int numeroInner, byte comando, byte[] pacote)
        {
            try
            {
                mutex.WaitOne();

                if (Equipamento.getInstanceInners()[this.numeroInner].Cliente.Connected && Equipamento.getInstanceInners()[this.numeroInner].Estado.GetType() == typeof(Estados.Pronto) && comando <= 0xC7)
                {
                    pacoteDados.PreparandoDadosTransmissao(comando, pacote);
                    // If the builder produced no frame, the method returns false without calling
                    // TratarFalha or changing state.
                    if (pacoteDados.BufferSaida.Count() > 0)
                    {
                        this.comandoEsperado = comando;
                        NotificarObserver(pacoteDados.BufferSaida.Item(0), "E", DateTime.Now);
                        Equipamento.getInstanceInners()[this.numeroInner].Estado = Estados.Transmissao.getInstance();
                        this.tamanhoBytesEnviados = (pacote == null) ? 0 : pacote.Length;
                        this.DataAtualizado = DateTime.Now;
                        return Equipamento.getInstanceInners()[this.numeroInner].Cliente.Client.Send(pacoteDados.BufferSaida.Item(0)) > 0;
                    }
                }
                else
                {
                    TratarFalha(comando, (pacote == null) ? 0 : pacote.Length, "FS");
                }
                return false;
            }
            catch (Exception ex)
            {
                // Any exception, including a missing registry key, closes the connection's
                // sockets.
                TratarFalhaDeConexao();
                Exception e = new Exception(ex.Message + " -> comando: " + comando + " -> Inner: " + numeroInner);
                Utils.GravarErros(e);
                return false;
            }
            finally
            {
                if (pacoteDados.BufferSaida.Count() > 0)
                {
                    this.pacoteDados.BufferSaida.Remover(0);
                }

                mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Same gate and flow as the number overload, but the ip argument picks the entry; a
        /// missing ip throws KeyNotFound into the catch, which closes this connection.
        /// </summary>
        public bool SendData(string ip, byte comando, byte[] pacote)
        {
            try
            {
                mutex.WaitOne();

                if (Equipamento.getInstanceInnersIP()[ip].Cliente.Connected && Equipamento.getInstanceInnersIP()[ip].Estado.GetType() == typeof(Estados.Pronto) && comando <= 0xC7)
                {
                    pacoteDados.PreparandoDadosTransmissao(comando, pacote);
                    if (pacoteDados.BufferSaida.Count() > 0)
                    {
                        this.comandoEsperado = comando;
                        NotificarObserver(pacoteDados.BufferSaida.Item(0), "E", DateTime.Now);
                        Equipamento.getInstanceInnersIP()[ip].Estado = Estados.Transmissao.getInstance();
                        this.tamanhoBytesEnviados = (pacote == null) ? 0 : pacote.Length;
                        this.DataAtualizado = DateTime.Now;
                        return Equipamento.getInstanceInnersIP()[ip].Cliente.Client.Send(pacoteDados.BufferSaida.Item(0)) > 0;
                    }
                }
                else
                {
                    TratarFalha(comando, (pacote == null) ? 0 : pacote.Length, "FS");
                }
                return false;
            }
            catch (Exception e)
            {
                TratarFalhaDeConexao();
                Utils.GravarErros(e);
                return false;
            }
            finally
            {
                if (pacoteDados.BufferSaida.Count() > 0)
                {
                    this.pacoteDados.BufferSaida.Remover(0);
                }

                mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Reports the registered socket for this.numeroInner, and the argument is not used.
        /// TcpClient.Connected reflects the state as of the last socket operation, and a missing
        /// key gives false.
        /// </summary>
        public bool Conectado(int numeroInner)
        {
            try
            {
                return Equipamento.getInstanceInners()[this.numeroInner].Cliente.Connected;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sends a raw 2-byte reply, dado first and comando second, without framing, state change
        /// or the mutex. It uses the registered socket when that one is connected, and otherwise
        /// this instance's own socket. If neither is connected, ParaComunicacao may mark the
        /// connection down, and the result is false.
        /// </summary>
        public bool SendResponse(int numeroInner, byte comando, byte dado)
        {
            byte[] resposta = new byte[2];

            try
            {
                resposta[0] = dado;
                resposta[1] = comando;
                if (Equipamento.getInstanceInners().ContainsKey(this.numeroInner) && Equipamento.getInstanceInners()[this.numeroInner].Cliente.Connected)
                {
                    NotificarObserver(resposta, "E", DateTime.Now);
                    return Equipamento.getInstanceInners()[this.numeroInner].Cliente.Client.Send(resposta) > 0;
                }
                else if (this.cliente.Client.Connected)
                {
                    NotificarObserver(resposta, "E", DateTime.Now);
                    return this.cliente.Client.Send(resposta) > 0;
                }
                else
                {
                    this.ParaComunicacao();
                    return false;
                }
            }
            catch
            {
                return false;
            }
            finally
            {
                resposta = null;
            }
        }

        /// <summary>
        /// IP-keyed form of the 2-byte reply: the entry under the ip argument is tried first, then
        /// this instance's own socket.
        /// </summary>
        public bool SendResponse(string ip, byte comando, byte dado)
        {
            byte[] resposta = new byte[2];

            try
            {
                resposta[0] = dado;
                resposta[1] = comando;
                if (Equipamento.getInstanceInnersIP().ContainsKey(ip) && Equipamento.getInstanceInnersIP()[ip].Cliente.Connected)
                {
                    NotificarObserver(resposta, "E", DateTime.Now);
                    return Equipamento.getInstanceInnersIP()[ip].Cliente.Client.Send(resposta) > 0;
                }
                else if (this.cliente.Client.Connected)
                {
                    NotificarObserver(resposta, "E", DateTime.Now);
                    return this.cliente.Client.Send(resposta) > 0;
                }
                else
                {
                    this.ParaComunicacao();
                    return false;
                }
            }
            catch
            {
                return false;
            }
            finally
            {
                resposta = null;
            }
        }

        /// <summary>
        /// Like SendData but the payload first passes through Utils.VerificaPacote and the frame
        /// carries numeroPacote. ContainsKey checks the numeroInner argument, while every indexer
        /// uses this.numeroInner.
        /// </summary>
        public bool SendData(int numeroInner, byte comando, byte[] pacote, byte numeroPacote)
        {
            try
            {
                if (this.ip.Equals("10.0.47.254"))
                    Console.WriteLine("Comecou");
                mutex.WaitOne();

                if (Equipamento.getInstanceInners().ContainsKey(numeroInner) &&
                    Equipamento.getInstanceInners()[this.numeroInner].Cliente.Connected &&
                    Equipamento.getInstanceInners()[this.numeroInner].Estado.GetType() == typeof(Estados.Pronto) &&
                    comando <= 0xC7)
                {
                    pacote = Utils.VerificaPacote(pacote);

                    pacoteDados.PreparandoDadosTransmissao(comando, pacote, numeroPacote);
                    this.comandoEsperado = comando;
                    byte[] teste = pacoteDados.BufferSaida.Item(0);
                    NotificarObserver(pacoteDados.BufferSaida.Item(0), "E", DateTime.Now);
                    Equipamento.getInstanceInners()[this.numeroInner].Estado = Estados.Transmissao.getInstance();
                    this.tamanhoBytesEnviados = pacote.Length;
                    this.DataAtualizado = DateTime.Now;
                    return Equipamento.getInstanceInners()[this.numeroInner].Cliente.Client.Send(pacoteDados.BufferSaida.Item(0)) > 0;
                }
                // Reached when any gate condition fails, such as the entry not being in Pronto
                // because an earlier request is still pending.
                TratarFalha(comando, (pacote == null) ? 0 : pacote.Length, "FS");
                return false;
            }
            catch (Exception ex)
            {
                TratarFalhaDeConexao();
                Utils.GravarLogs("Erro em SendData dados Exception Comunicação " + ex.Message);
                return false;
            }
            finally
            {
                if (pacoteDados.BufferSaida.Count() > 0)
                {
                    this.pacoteDados.BufferSaida.Remover(0);
                }

                mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// IP-keyed form with a packet number: the ip argument both passes the ContainsKey gate and
        /// selects the entry.
        /// </summary>
        public bool SendData(string ip, byte comando, byte[] pacote, byte numeroPacote)
        {
            try
            {
                if (ip.Equals("10.0.47.254"))
                    Console.WriteLine("Comecou");
                mutex.WaitOne();

                if (Equipamento.getInstanceInnersIP().ContainsKey(ip) && Equipamento.getInstanceInnersIP()[ip].Cliente.Connected && Equipamento.getInstanceInnersIP()[ip].Estado.GetType() == typeof(Estados.Pronto) && comando <= 0xC7)
                {
                    pacote = Utils.VerificaPacote(pacote);

                    pacoteDados.PreparandoDadosTransmissao(comando, pacote, numeroPacote);
                    this.comandoEsperado = comando;
                    byte[] teste = pacoteDados.BufferSaida.Item(0);
                    NotificarObserver(pacoteDados.BufferSaida.Item(0), "E", DateTime.Now);
                    Equipamento.getInstanceInnersIP()[ip].Estado = Estados.Transmissao.getInstance();
                    this.tamanhoBytesEnviados = pacote.Length;
                    this.DataAtualizado = DateTime.Now;
                    return Equipamento.getInstanceInnersIP()[ip].Cliente.Client.Send(pacoteDados.BufferSaida.Item(0)) > 0;
                }
                TratarFalha(comando, (pacote == null) ? 0 : pacote.Length, "FS");
                return false;
            }
            catch (Exception ex)
            {
                TratarFalhaDeConexao();
                Utils.GravarLogs("Erro em SendData dados Exception Comunicação " + ex.Message);
                return false;
            }
            finally
            {
                if (pacoteDados.BufferSaida.Count() > 0)
                {
                    this.pacoteDados.BufferSaida.Remover(0);
                }

                mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Handles a refused request. If the connection is not found down, a 5-byte record is
        /// logged: the command, then the 4-byte length from BitConverter. Example on a
        /// little-endian machine: command 0x41 and length 300 (0x012C) give 41 2C 01 00 00. If the
        /// last accepted send is more than 1500 ms old, the pending request is turned into a
        /// timeout, even when the connection was reported down.
        /// </summary>
        private void TratarFalha(byte comando, int tamanhoPacote, string falha)
        {
            try
            {
                if (!this.ParaComunicacao())
                {
                    byte[] dados = new byte[5];
                    Array.Copy(BitConverter.GetBytes(tamanhoPacote), 0, dados, 1, 4);
                    dados[0] = comando;
                    NotificarObserver(dados, falha, DateTime.Now);
                }
                // Example: a request accepted at t and a second call at t + 0.4 s is only logged,
                // while a call at t + 2 s runs GerarTimeout and resets the state to Pronto.
                if (Math.Abs(DateTime.Now.Subtract(DataAtualizado).TotalMilliseconds) > 1500)
                    GerarTimeout();
            }
            catch (NullReferenceException)
            {
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns true when the registered entry has a socket that is no longer Connected. In that
        /// case statusConexao is cleared, so the read chain stops, and Disconnected is raised. A
        /// missing key also counts as true, which makes TratarFalha skip its log record. Other
        /// errors give false.
        /// </summary>
        private bool ParaComunicacao()
        {
            try
            {
                if (!this.comunicacaoIp)
                {
                    if (Equipamento.getInstanceInners().ContainsKey(this.numeroInner) && Equipamento.getInstanceInners()[this.numeroInner].Cliente != null && !Equipamento.getInstanceInners()[this.numeroInner].Cliente.Connected)
                    {
                        statusConexao = false;
                        Equipamento.getInstanceInnerInterface().RaiseDisconnected(Convert.ToInt32(this.numeroInner));
                        return true;
                    }
                    return false;
                }
                else
                {
                    if (Equipamento.getInstanceInnersIP().ContainsKey(this.ip) && Equipamento.getInstanceInnersIP()[this.ip].Cliente != null && !Equipamento.getInstanceInnersIP()[this.ip].Cliente.Connected)
                    {
                        statusConexao = false;
                        Equipamento.getInstanceInnerInterfaceIP().RaiseDisconnected(this.ip);
                        return true;
                    }
                    return false;
                }
            }
            catch (KeyNotFoundException)
            {
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Requests a reply for a command above 0xC7. The reception frame is built with the
        /// expected size, bytesResposta is resized to it, the registered state becomes Recepcao,
        /// and the frame is sent. The entry is found by this.numeroInner, not by the argument.
        /// </summary>
        public bool ReceiveData(int numeroInner, byte comando, int tamanhoResposta)
        {
            try
            {
                if (this.ip.Equals("10.0.47.254"))
                    Console.WriteLine("Comecou");
                mutex.WaitOne();

                if (Equipamento.getInstanceInners()[this.numeroInner].Cliente.Connected && Equipamento.getInstanceInners()[this.numeroInner].Estado.GetType() == typeof(Estados.Pronto) && comando > 0xC7)
                {
                    this.tamanhoBytesAReceber = tamanhoResposta;
                    pacoteDados.PreparandoDadosRecepcao(comando, this.tamanhoBytesAReceber);
                    this.comandoEsperado = comando;
                    this.tamanhoBytesAReceber = tamanhoResposta;
                    // Array.Resize creates the array when bytesResposta is still null and keeps
                    // existing leading bytes when it grows.
                    Array.Resize(ref this.bytesResposta, tamanhoResposta);
                    NotificarObserver(pacoteDados.BufferSaida.Item(0), "E", DateTime.Now);
                    Equipamento.getInstanceInners()[this.numeroInner].Estado = Estados.Recepcao.getInstance();
                    this.DataAtualizado = DateTime.Now;
                    return Equipamento.getInstanceInners()[this.numeroInner].Cliente.Client.Send(pacoteDados.BufferSaida.Item(0)) > 0;
                }

                TratarFalha(comando, tamanhoResposta, "FR");
                return false;
            }
            catch (Exception ex)
            {
                TratarFalhaDeConexao();
                Utils.GravarLogs("Erro em ReceiveData dados Exception Comunicação " + ex.Message);
                return false;
            }
            finally
            {
                if (pacoteDados.BufferSaida.Count() > 0)
                {
                    this.pacoteDados.BufferSaida.Remover(0);
                }

                mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Same as the overload above, except that pacote is passed to the frame builder along with
        /// the command and expected size.
        /// </summary>
        public bool ReceiveData(int numeroInner, byte comando, int tamanhoResposta, byte[] pacote)
        {
            try
            {
                if (this.ip.Equals("10.0.47.254"))
                    Console.WriteLine("Comecou");
                mutex.WaitOne();

                if (Equipamento.getInstanceInners()[this.numeroInner].Cliente.Connected && Equipamento.getInstanceInners()[this.numeroInner].Estado.GetType() == typeof(Estados.Pronto) && comando > 0xC7)
                {
                    this.tamanhoBytesAReceber = tamanhoResposta;
                    pacoteDados.PreparandoDadosRecepcao(comando, this.tamanhoBytesAReceber, pacote);
                    this.comandoEsperado = comando;
                    this.tamanhoBytesAReceber = tamanhoResposta;
                    Array.Resize(ref this.bytesResposta, tamanhoResposta);
                    NotificarObserver(pacoteDados.BufferSaida.Item(0), "E", DateTime.Now);
                    Equipamento.getInstanceInners()[this.numeroInner].Estado = Estados.Recepcao.getInstance();
                    this.DataAtualizado = DateTime.Now;
                    return Equipamento.getInstanceInners()[this.numeroInner].Cliente.Client.Send(pacoteDados.BufferSaida.Item(0)) > 0;
                }

                TratarFalha(comando, tamanhoResposta, "FR");
                return false;
            }
            catch (Exception ex)
            {
                TratarFalhaDeConexao();
                Utils.GravarLogs("Erro em ReceiveData dados Exception Comunicação " + ex.Message);
                return false;
            }
            finally
            {
                if (pacoteDados.BufferSaida.Count() > 0)
                {
                    this.pacoteDados.BufferSaida.Remover(0);
                }

                mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// IP-keyed form: the ip argument both passes the gate and selects the entry that moves to
        /// Recepcao.
        /// </summary>
        public bool ReceiveData(string ip, byte comando, int tamanhoResposta)
        {
            try
            {
                mutex.WaitOne();

                if (Equipamento.getInstanceInnersIP()[ip].Cliente.Connected && Equipamento.getInstanceInnersIP()[ip].Estado.GetType() == typeof(Estados.Pronto) && comando > 0xC7)
                {
                    this.tamanhoBytesAReceber = tamanhoResposta;
                    pacoteDados.PreparandoDadosRecepcao(comando, this.tamanhoBytesAReceber);
                    this.comandoEsperado = comando;
                    this.tamanhoBytesAReceber = tamanhoResposta;
                    Array.Resize(ref this.bytesResposta, tamanhoResposta);
                    NotificarObserver(pacoteDados.BufferSaida.Item(0), "E", DateTime.Now);
                    Equipamento.getInstanceInnersIP()[ip].Estado = Estados.Recepcao.getInstance();
                    this.DataAtualizado = DateTime.Now;
                    return Equipamento.getInstanceInnersIP()[ip].Cliente.Client.Send(pacoteDados.BufferSaida.Item(0)) > 0;
                }

                TratarFalha(comando, tamanhoResposta, "FR");
                return false;
            }
            catch (Exception ex)
            {
                this.TratarFalhaDeConexao();
                Utils.GravarLogs("Erro em ReceiveData dados Exception Comunicação " + ex.Message);
                return false;
            }
            finally
            {
                if (pacoteDados.BufferSaida.Count() > 0)
                {
                    this.pacoteDados.BufferSaida.Remover(0);
                }

                mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Posts one asynchronous read of up to 1024 bytes into a fresh array, but only while
        /// statusConexao is true. Longer replies arrive across several reads and are joined in
        /// pacotesJaLidos. Each completion posts the next read, so there is at most one read
        /// outstanding.
        /// </summary>
        private void EsperandoDados()
        {
            try
            {
                if (this.statusConexao)
                {
                    AsyncCallback delegado = new AsyncCallback(RecebimentoCompleto);
                    this.pacoteCliente.socketCliente = this.cliente;
                    this.pacoteCliente.Pacotes = new byte[1024];
                    this.cliente.Client.BeginReceive(pacoteCliente.Pacotes, 0, pacoteCliente.Pacotes.Length, SocketFlags.None, delegado, pacoteCliente);
                }
            }
            catch (ObjectDisposedException ex)
            {
                TratarFalhaDeConexao();
                Utils.GravarLogs("Erro em Esperando dados ObjectDisposedException Comunicação" + ex.Message);
            }
            catch (SocketException ex)
            {
                TratarFalhaDeConexao();
                Utils.GravarLogs("Erro em Esperando dados SocketException Comunicação " + ex.Message);
            }
            catch (Exception ex)
            {
                Utils.GravarErros(ex);
                this.TratarFalhaDeConexao();
            }
        }

        private void TratarFalhaDeConexao()
        {
            // Sockets are closed before the event, so a Disconnected handler already finds this
            // connection closed.
            FinalizarComunicacaoInner();
            // A socket the library closes itself is reported disconnected too, once, while this
            // connection is still the terminal's; that clears InnerAtual for its reconnection.
            InnerClientConexao registrado;
            if (this.comunicacaoIp)
            {
                if (Equipamento.getInstanceInnersIP().TryGetValue(this.ip, out registrado) && registrado.InnerAtual == this)
                    Equipamento.getInstanceInnerInterfaceIP().RaiseDisconnected(this.ip);
            }
            else if (Equipamento.getInstanceInners().TryGetValue(this.numeroInner, out registrado) && registrado.InnerAtual == this)
            {
                Equipamento.getInstanceInnerInterface().RaiseDisconnected(this.numeroInner);
            }
        }

        private void PassarParaEstadoPronto()
        {
            if (!this.comunicacaoIp)
            {
                if (numeroInner >= 0 && Equipamento.getInstanceInners().ContainsKey(numeroInner))
                {
                    Equipamento.getInstanceInners()[this.numeroInner].Estado = Estados.Pronto.getInstance();
                }
            }
            else
            {
                if (numeroInner >= 0 && Equipamento.getInstanceInners().ContainsKey(numeroInner))
                {
                    Equipamento.getInstanceInnersIP()[this.ip].Estado = Estados.Pronto.getInstance();
                }
            }
        }

        /// <summary>
        /// Completion of each read, on an I/O thread. The mutex is held for the whole parse, so
        /// requests from other threads wait. A positive count is logged, appended, parsed once 5 or
        /// more bytes are held, and the next read is posted. Zero bytes means the peer closed, and
        /// the chain ends without a new read. On errors the connection is torn down and numeroInner
        /// is recorded in the socket error list. When statusConexao was already cleared, the mutex
        /// is released and only the offline check runs.
        /// </summary>
        private void RecebimentoCompleto(IAsyncResult resultado)
        {
            mutex.WaitOne();

            if (this.statusConexao)
            {
                byte[] pacotessRecebidos = new byte[0];
                int quantidadeBytesLidos = 0;

                try
                {
                    PacoteTCPCliente obj = (PacoteTCPCliente)resultado.AsyncState;
                    quantidadeBytesLidos = obj.socketCliente.Client.EndReceive(resultado);
                    if (quantidadeBytesLidos > 0)
                    {
                        System.Windows.Forms.Application.DoEvents();
                        System.Threading.Thread.Sleep(5);
                        pacotessRecebidos = obj.Pacotes;
                        // The "PR" record gets the whole 1024-byte read array, before it is
                        // trimmed to the bytes actually read.
                        NotificarObserver(pacotessRecebidos, "PR", DateTime.Now);
                        pacotessRecebidos = AdicionarDadosRecebidos(pacotessRecebidos, quantidadeBytesLidos);
                        // The accumulated buffer is parsed once it holds at least 5 bytes, so a
                        // reply whose last part comes in a short read is not left waiting.
                        if (this.pacotesJaLidos.Length >= 5)
                        {
                            LerPacote(pacotessRecebidos);
                        }
                        EsperandoDados();
                    }
                    else
                    {
                        // No new read is posted after a zero-byte read, so this connection stops
                        // receiving here.
                        TratarFinAck();
                    }
                }
                catch (ObjectDisposedException ex)
                {
                    if (this.ip == "10.0.47.254")
                    {
                        Console.WriteLine("Comecou");
                    }
                    this.TratarFalhaDeConexao();
                    Equipamento.getInstaceErrosSocket().Add(
                    numeroInner);
                    Utils.GravarLogs("Erro em RecebimentoCompleto dados ObjectDisposedException Comunicação " + ex.Message);
                }
                catch (SocketException ex)
                {
                    TratarFalhaDeConexao();
                    Equipamento.getInstaceErrosSocket().Add(
                    numeroInner);
                    Utils.GravarLogs("Erro em RecebimentoCompleto dados SocketException Comunicação " + ex.Message);
                }
                catch (Exception ex)
                {
                    Exception t = new Exception(ex.Message + " quantidadeBytesLidos " + quantidadeBytesLidos +
                    "   Inner número -> " + numeroInner, ex.InnerException);
                    Utils.GravarErros(t);
                    this.TratarFalhaDeConexao();
                    FinalizarComunicacaoInner();
                }
                finally
                {
                    pacotessRecebidos = null;
                    mutex.ReleaseMutex();
                }
            }
            else
            {
                mutex.ReleaseMutex();
                this.VerificarInnerOffLine();
            }


        }

        /// <summary>
        /// Logs an empty "FINACK" record and raises Disconnected for this number or IP. The socket
        /// is not closed here, and statusConexao stays true.
        /// </summary>
        private void TratarFinAck()
        {
            try
            {
                NotificarObserver(new byte[0], "FINACK", DateTime.Now);
                if (!this.comunicacaoIp)
                {
                    Equipamento.getInstanceInnerInterface().RaiseDisconnected(Convert.ToInt32(this.numeroInner));
                }
                else
                {
                    Equipamento.getInstanceInnerInterfaceIP().RaiseDisconnected(this.ip);
                }
            }
            catch (KeyNotFoundException)
            {
            }
            catch (Exception ex)
            {
                Utils.GravarErros(ex);
            }
        }

        /// <summary>
        /// Clears the flag and closes the socket, so the pending receive completes and finds the
        /// flag cleared.
        /// </summary>
        public void Desconectar()
        {
            try
            {
                statusConexao = false;
                this.cliente.Client.Close(0);
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException)
            {
            }
            catch (Exception ex)
            {
                Utils.GravarErros(ex);
            }
        }

        /// <summary>
        /// Drains every complete reply from pacotesJaLidos. The type is detected from the head of
        /// the accumulated buffer, not from the last read, and the loop stops when the buffer holds
        /// fewer than 5 bytes or the handler extracts nothing, which leaves a partial reply for the
        /// next read.
        /// </summary>
        private void LerPacote(object pacote)
        {
            lock (balanceLock)
            {
                byte[] pacotessRecebidos = (byte[])pacote;
                bool continuarLaco = true;
                do
                {
                    Brimeno.Inner.TiposResposta.TipoRespostaAbstract tipoRecebido
                    = VerificarTipodeDados(pacotesJaLidos);
                    // The handler gets the accumulator by ref and returns one reply, or an empty
                    // array while the reply at the head is still incomplete.
                    pacotessRecebidos = tipoRecebido.TratarPacoteRecebido(ref this.pacotesJaLidos, this);
                    if (pacotessRecebidos.Length > 0)
                    {
                        NotificarObserver(pacotessRecebidos, "R", DateTime.Now);
                        // The reply is processed before it is trimmed, so the state object still
                        // sees the accumulator with the reply at its head. Example: with 12 bytes
                        // holding a 7-byte reply and 5 more bytes, the 7 are taken and the loop
                        // goes on with 5.
                        ProcessarPacote(pacotessRecebidos, tipoRecebido);
                        RemoverDadosProcessados(pacotessRecebidos);
                    }
                    else
                    {
                        continuarLaco = false;
                    }
                }
                while (continuarLaco && pacotesJaLidos.Length >= 5);
            }
        }

        /// <summary>
        /// Observers are kept in a plain list and may be attached more than once; each attachment
        /// is called separately.
        /// </summary>
        public void AnexarObserver(IObservarLog conteudoLog)
        {
            this.geradorDeLogs.Add(conteudoLog);
        }

        public void RemoverObserver(IObservarLog conteudoLog)
        {
            this.geradorDeLogs.Remove(conteudoLog);
        }

        /// <summary>
        /// The IsGravarLog setting is read on every call, so turning it on or off takes effect from
        /// the next frame. The type codes used in this class are "E" for sent frames, "PR" for raw
        /// reads, "R" for parsed replies, "FS" and "FR" for refused sends and receives, and
        /// "FINACK".
        /// </summary>
        public void NotificarObserver(byte[] pacote, string tipo, DateTime data)
        {
            if (Equipamento.getInstanceConfiguracao().IsGravarLog)
            {
                foreach (IObservarLog observadorLog in this.geradorDeLogs)
                {
                    observadorLog.Gravar(pacote, tipo, this.NumeroInner, this.Ip, data);
                }
            }
        }

        /// <summary>
        /// Closes the socket registered under ip and leaves the entry in place; that connection's
        /// pending read then fails and is torn down by its own callback. Returns true even when ip
        /// is not registered.
        /// </summary>
        public bool PararComunicacaoIP(string ip)
        {
            try
            {
                if (Equipamento.getInstanceInnersIP().ContainsKey(ip))
                {
                    Equipamento.getInstanceInnersIP()[ip].Cliente.Client.Close(0);
                }
                return true;
            }
            catch (Exception e)
            {
                Utils.GravarErros(e);
                return false;
            }
        }

        /// <summary>
        /// Under the socket lock, closes the socket registered under numero and the one under key
        /// -1 if present. Entries stay registered. True unless a close throws.
        /// </summary>
        public bool PararComunicacaoID(int numero)
        {
            try
            {
                lock (this.balanceSocketLock)
                {

                    if (Equipamento.getInstanceInners().ContainsKey(numero) && Equipamento.getInstanceInners()[numero].Cliente != null)
                    {
                        Equipamento.getInstanceInners()[numero].Cliente.Client.Close(0);
                    }
                    if (Equipamento.getInstanceInners().ContainsKey(-1) && Equipamento.getInstanceInners()[-1].Cliente != null)
                    {
                        Equipamento.getInstanceInners()[-1].Cliente.Client.Close(0);
                    }

                }
                return true;
            }
            catch (Exception e)
            {
                Utils.GravarErros(e);
                return false;
            }
        }
    }
}
