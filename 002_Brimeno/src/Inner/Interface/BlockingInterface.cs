/*
 * Turns the event-driven terminal link of InnerInterface into blocking calls for COM clients.
 * SendData and the default branch of ReceiveData store the expected command on the terminal's
 * shared entry in Equipamento, send, and then poll in AguardandoResposta. The poll ends once the
 * Ack, Nack, Data or Timeout handler sets processoFinalizado; resultadoProcessoFinalizado then
 * gives success and comandoDados any reply data. Ticket events are queued per terminal in the
 * static colecaoDePacotes, with online and offline tickets in separate lists, and handed out later
 * by ReceiveData and ReceiveDataNoResponse. InitComm has to run first because it creates that
 * collection.
 */
namespace Brimeno.Inner.Interface
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using Brimeno.Inner.Comunicacao;

    /// <summary>
    /// With ClassInterfaceType.None no class interface is generated, so COM clients reach this
    /// class only through IBlockingInterface.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.None)]
    public class BlockingInterface : IBlockingInterface
    {
        /// <summary>
        /// Per-instance link to the terminals; its seven events are subscribed in the constructor
        /// and unsubscribed in the finalizer.
        /// </summary>
        private InnerInterface innerInterface;

        public BlockingInterface()
        {
            this.innerInterface = new InnerInterface();
            this.InicializarEventos();
        }

        public bool InitComm(int porta)
        {
            this.InicializarColecao();
            return this.innerInterface.InitComm(porta);
        }

        /// <summary>
        /// Same as the overload above, using port 3570.
        /// </summary>
        public bool InitComm()
        {
            this.InicializarColecao();
            return this.innerInterface.InitComm(3570);
        }

        /// <summary>
        /// Any exception while closing is reported as false instead of being thrown.
        /// </summary>
        public bool FinishComm()
        {
            try
            {
                return this.innerInterface.FinishComm();
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sends through the terminal entry's own InnerAtual and returns only whether the send
        /// succeeded. The wait that follows fills resultadoProcessoFinalizado but does not change
        /// the return value. An unknown terminal number fails at the first lookup, and the catch
        /// turns that into false.
        /// </summary>
        public bool SendData(int numeroInner, byte comando, ref byte[] pacote, byte numeroPacote)
        {
            bool flag = true;
            try
            {
                Equipamento.getInstanceInners()[numeroInner].processoFinalizado = false;
                flag = this.InnerExiste(numeroInner);
                if (flag)
                {
                    RemoverItemErro(numeroInner);
                    // The checked packet replaces the caller's array through the ref parameter,
                    // and its length sizes the wait below.
                    pacote = Utils.VerificaPacote(pacote);
                    // ComandoEsperado is set before sending so that the event handlers recognise
                    // an Ack, Nack, Data or Timeout for this command.
                    Equipamento.getInstanceInners()[numeroInner].ComandoEsperado = comando;
                    Equipamento.getInstanceInners()[numeroInner].resultadoProcessoFinalizado = false;
                    flag = Equipamento.getInstanceInners()[numeroInner].InnerAtual.SendData(numeroInner, comando, pacote, numeroPacote);
                    if (flag)
                    {
                        // Read offline records are cleared only after the send succeeded.
                        this.LimparBilhetesLidos(numeroInner);
                        Equipamento.getInstanceInners()[numeroInner].processoFinalizado = false;
                        Equipamento.getInstanceInners()[numeroInner].NumeroInnerAguardando = numeroInner;
                        this.AguardandoResposta(numeroInner, comando, pacote.Length);
                        return flag;
                    }
                }
                return flag;
            }
            catch (Exception exception)
            {
                Exception ex = new Exception(exception.Message + " -> comando: " + Convert.ToInt32(comando) + " -> Inner: " + numeroInner);
                Utils.GravarErros(ex);
                return false;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Clears a stale socket-error mark for the terminal; otherwise the next AguardandoResposta
        /// would end the new wait at once as failed.
        /// </summary>
        private static void RemoverItemErro(int numeroInner)
        {
            if (Equipamento.getInstaceErrosSocket().Contains(numeroInner))
            {
                Equipamento.getInstaceErrosSocket().Remove(numeroInner);
            }
        }

        /// <summary>
        /// Unlike the overload above, this one sends through innerInterface and returns the outcome
        /// of the wait, not of the send. It catches nothing, so a failing lookup or send reaches
        /// the caller as an exception.
        /// </summary>
        public bool SendData(int numeroInner, byte comando, ref byte[] pacote)
        {
            try
            {
                Equipamento.getInstanceInners()[numeroInner].processoFinalizado = false;
                bool flag = this.InnerExiste(numeroInner);
                if (flag)
                {
                    RemoverItemErro(numeroInner);
                    this.LimparBilhetesLidos(numeroInner);
                    Equipamento.getInstanceInners()[numeroInner].resultadoProcessoFinalizado = false;
                    Equipamento.getInstanceInners()[numeroInner].processoFinalizado = false;
                    pacote = Utils.VerificaPacote(pacote);
                    Equipamento.getInstanceInners()[numeroInner].ComandoEsperado = comando;
                    flag = this.innerInterface.SendData(numeroInner, comando, ref pacote);
                    if (flag)
                    {
                        Equipamento.getInstanceInners()[numeroInner].NumeroInnerAguardando = numeroInner;
                        this.AguardandoResposta(numeroInner, comando, pacote.Length);
                        return Equipamento.getInstanceInners()[numeroInner].resultadoProcessoFinalizado;
                    }
                }
                return flag;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Clears the offline records of the terminal that were already read.
        /// </summary>
        private void LimparBilhetesLidos(int numeroInner)
        {
            ListasRegistrosClient item = BlockingInterface.colecaoDePacotes.Item(numeroInner);
            // The terminal's list object is also the lock taken by the ticket handler and the
            // readers, so this removal and arriving tickets do not interleave.
            lock (item)
            {
                item.RegistroOffLine.RemoveAll(a => a.Lido);
            }
        }

        /// <summary>
        /// Answers only once the previous exchange has finished. Returns true only when the
        /// response was sent and the terminal still has an offline record marked read, meaning one
        /// handed out by an offline read and not yet cleared. Any exception yields false.
        /// </summary>
        public bool SendResponse(int numeroInner, byte resposta)
        {
            try
            {
                if (Equipamento.getInstanceInners()[numeroInner].processoFinalizado)
                {
                    ListasRegistrosClient listaBilhetes = BlockingInterface.colecaoDePacotes.Item(numeroInner);
                    if (this.innerInterface.SendResponse(numeroInner, resposta))
                    {
                        RegistrosOffLine registro;
                        lock (listaBilhetes)
                        {
                            registro = listaBilhetes.RegistroOffLine.Find(a => a.Lido && a.NumeroInner == numeroInner);
                        }
                        if ((listaBilhetes != null) && (registro != null))
                        {
                            return true;
                        }
                        listaBilhetes = null;
                        return false;
                    }
                    listaBilhetes = null;
                    return false;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        private void LimparListaBilheteOff(List<RegistrosOffLine> ListaBilhetes, int IndexRemover, int QuantidadeRemover)
        {
            for (int i = 1; i < QuantidadeRemover; i++)
            {
                ListaBilhetes.RemoveAt(IndexRemover);
                IndexRemover++;
                if (IndexRemover >= ListaBilhetes.Count)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Fills pacote with a reply of tamanhoResposta bytes. Command 0xcf takes the first unread
        /// online ticket from the local queue and 0xcc the first unread offline ticket, and neither
        /// of these talks to the terminal. Any other command is sent as a read request and waited
        /// for in the same way as SendData.
        /// </summary>
        public bool ReceiveData(int numeroInner, byte comando, ref byte[] pacote, int tamanhoResposta)
        {
            bool flag = false;
            ListasRegistrosClient listaBilhetes;
            try
            {
                BlockingInterface.colecaoDePacotes.Item(numeroInner);
                // destinationArray is a fresh zeroed buffer that replaces comandoDados after the
                // reply is taken, so a later read that gets no Data event does not return this
                // reply again.
                byte[] destinationArray = new byte[tamanhoResposta];
                pacote = new byte[tamanhoResposta];
                listaBilhetes = BlockingInterface.colecaoDePacotes.Item(numeroInner);
                flag = this.InnerExiste(numeroInner);
                if (flag)
                {
                    // Read offline records are cleared before any read but the offline one, which
                    // takes the first unread record and marks it read, as ReceiveDataNoResponse does.
                    if (comando != 0xcc) this.LimparBilhetesLidos(numeroInner);
                    switch (comando)
                    {
                        case 0xcf:
                            flag = this.VerificarBilheteOnline(ref pacote, listaBilhetes, numeroInner);
                            break;

                        case 0xcc:
                            flag = this.ReceiveDataNoResponse(numeroInner, comando, ref pacote, tamanhoResposta);
                            break;

                        default:
                            Equipamento.getInstanceInners()[numeroInner].resultadoProcessoFinalizado = false;
                            RemoverItemErro(numeroInner);
                            flag = this.innerInterface.ReceiveData(numeroInner, comando, tamanhoResposta);
                            if (flag)
                            {
                                Equipamento.getInstanceInners()[numeroInner].ComandoEsperado = comando;
                                Equipamento.getInstanceInners()[numeroInner].processoFinalizado = false;
                                Equipamento.getInstanceInners()[numeroInner].NumeroInnerAguardando = numeroInner;
                                // The wait is sized from tamanhoResposta, because pacote was
                                // allocated to that length above.
                                this.AguardandoResposta(numeroInner, comando, pacote.Length);
                                flag = Equipamento.getInstanceInners()[numeroInner].resultadoProcessoFinalizado;
                                pacote = new byte[tamanhoResposta];
                                // pacote becomes the array stored by the Data handler. If the wait
                                // ended without one, flag is false and pacote is whatever
                                // comandoDados held before.
                                pacote = Equipamento.getInstanceInners()[numeroInner].comandoDados;
                                Equipamento.getInstanceInners()[numeroInner].comandoDados = destinationArray;
                            }
                            break;
                    }
                }
                return flag;
            }
            catch (Exception exception)
            {
                Utils.GravarErros(exception);
                return false;
            }
            finally
            {
                listaBilhetes = null;
            }
        }

        /// <summary>
        /// Reads only the locally queued tickets. It sends nothing and does not check that the
        /// terminal is registered; commands other than 0xcf and 0xcc return false.
        /// </summary>
        public bool ReceiveDataNoResponse(int numeroInner, byte comando, ref byte[] pacote, int tamanhoResposta)
        {
            try
            {
                ListasRegistrosClient listaBilhetes = BlockingInterface.colecaoDePacotes.Item(numeroInner);
                if (listaBilhetes != null)
                {
                    switch (comando)
                    {
                        case 0xcf:
                            return this.VerificarBilheteOnline(ref pacote, listaBilhetes, numeroInner);

                        case 0xcc:
                        lock (listaBilhetes)
                        {
                            // Marking the record read keeps it out of later offline reads. It
                            // stays in the list until LimparBilhetesLidos or the next new offline
                            // ticket removes read records, which lets SendResponse still find it.
                            RegistrosOffLine reg = listaBilhetes.RegistroOffLine.Find(a => !a.Lido && a.NumeroInner == numeroInner);
                            if (reg != null)
                            {
                                reg.Lido = true;
                                return this.VerificarBilheteOffline(ref pacote, reg.BilheteOffLine);
                            }
                            return false;
                        }
                        default:
                            return false;
                    }
                }
                return false;
            }
            catch (Exception exception)
            {
                Utils.GravarErros(exception);
                return false;
            }
        }

        /// <summary>
        /// Subscribes the seven handlers. The constructor already calls this, and each further call
        /// adds every handler once more.
        /// </summary>
        public void InicializarEventos()
        {
            this.innerInterface.OnConnected += new EventHandler<Connected>(this.innerInterface_Connected);
            this.innerInterface.OnDisconnected += new EventHandler<Disconnected>(this.innerInterface_Disconnected);
            this.innerInterface.OnAck += new EventHandler<Ack>(this.innerInterface_Ack);
            this.innerInterface.OnNack += new EventHandler<Nack>(this.innerInterface_Nack);
            this.innerInterface.OnData += new EventHandler<Data>(this.innerInterface_Data);
            this.innerInterface.OnTimeout += new EventHandler<TimeoutInner>(this.innerInterface_Timeout);
            this.innerInterface.OnTicket += new EventHandler<Ticket>(this.innerInterface_Ticket);
        }

        /// <summary>
        /// Creates the shared collection only once, so later InitComm calls on any instance keep
        /// the existing queues.
        /// </summary>
        private void InicializarColecao()
        {
            if (BlockingInterface.colecaoDePacotes == null)
            {
                BlockingInterface.colecaoDePacotes = new CollectionClients();
            }
        }

        private bool InnerExiste(int numeroInner)
        {
            if (Equipamento.getInstanceInners().ContainsKey(numeroInner))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Polls until a handler sets processoFinalizado or the attempts run out, sleeping 2 ms
        /// between passes. A socket-error mark for the terminal ends the wait as failed and clears
        /// the mark. Returns false when the attempts ran out.
        /// </summary>
        private bool AguardandoResposta(int numeroInner, int comando, int tamanhoPacote)
        {
            for (int tentativas = this.CalculoTempoAguardaResposta(comando, tamanhoPacote); !Equipamento.getInstanceInners()[numeroInner].processoFinalizado && (tentativas-- > 0); System.Threading.Thread.Sleep(2))
            {
                if (Equipamento.getInstaceErrosSocket().Contains(numeroInner))
                {
                    Equipamento.getInstanceInners()[numeroInner].processoFinalizado = true;
                    Equipamento.getInstanceInners()[numeroInner].resultadoProcessoFinalizado = false;
                    Equipamento.getInstaceErrosSocket().Remove(numeroInner);
                }
            }
            return Equipamento.getInstanceInners()[numeroInner].processoFinalizado;
        }

        /// <summary>
        /// Attempts are TryCount plus twice the packet size, or plus 1 for an empty packet. Command
        /// 0x73 is sized as 45000 bytes and command 220 as 3000. With TryCount 3, a 10-byte packet
        /// gets 23 passes while 0x73 gets 90003, about 180 seconds of sleep at 2 ms each.
        /// </summary>
        private int CalculoTempoAguardaResposta(int comando, int tamanhoPacote)
        {
            if (comando == 0x73)
            {
                tamanhoPacote = 0x0000AFC8;
            }
            else if (comando == 220)
            {
                tamanhoPacote = 0x00000BB8;
            }
            int tentativas = Equipamento.getInstanceConfiguracao().TryCount + ((tamanhoPacote == 0) ? 1 : (tamanhoPacote * 2));
            return tentativas;
        }

        /// <summary>
        /// Copies the first 24 bytes of the stored offline ticket into a new array; a ticket
        /// shorter than 24 bytes makes Array.Copy throw.
        /// </summary>
        private bool VerificarBilheteOffline(ref byte[] pacote, Array Bilhete)
        {
            pacote = new byte[0x18];
            Array.Copy(Bilhete, pacote, 0x18);
            return true;
        }

        /// <summary>
        /// Hands back the first unread online ticket for the terminal and removes it from the
        /// queue, so each online ticket is returned once.
        /// </summary>
        private bool VerificarBilheteOnline(ref byte[] pacote, ListasRegistrosClient listaBilhetes, int numeroInner)
        {
            lock (listaBilhetes)
            {
                RegistrosOnLine registro = listaBilhetes.RegistrosOnLine.Find(new Predicate<RegistrosOnLine>(r => (r.NumeroInner == numeroInner) && !r.Lido));
                if ((listaBilhetes != null) && (registro != null))
                {
                    pacote = new byte[0x18];
                    pacote = registro.BilheteOnLine;
                    listaBilhetes.RegistrosOnLine.Remove(registro);
                    return true;
                }
                return false;
            }
        }

        private void innerInterface_Connected(object sender, Connected e)
        {
            // Each connection registers a fresh set of record lists for the terminal number in the
            // shared collection.
            BlockingInterface.colecaoDePacotes.Adicionar(new ListasRegistrosClient(), e.NumeroInner);
        }

        private void innerInterface_Disconnected(object sender, Disconnected e)
        {
            try
            {
                if (Equipamento.getInstanceInners().ContainsKey(e.NumeroInner))
                {
                    Equipamento.getInstanceInners().Remove(e.NumeroInner);
                }
                if (Equipamento.getInstanceInners()[e.NumeroInner].NumeroInnerAguardando == e.NumeroInner)
                {
                    Equipamento.getInstanceInners()[e.NumeroInner].processoFinalizado = true;
                    Equipamento.getInstanceInners()[e.NumeroInner].resultadoProcessoFinalizado = false;
                }
            }
            catch (Exception exception)
            {
                Exception ex = new Exception(exception.Message + " -> Inner: " + e.NumeroInner);
                Utils.GravarErros(ex);
            }
        }

        private void innerInterface_Ack(object sender, Ack e)
        {
            // Each reply handler acts only when the event's terminal is the one waiting and its
            // command matches ComandoEsperado, so a late reply to an earlier command does not end
            // the current wait.
            if ((Equipamento.getInstanceInners()[e.NumeroInner].NumeroInnerAguardando == e.NumeroInner) && (e.Comando == Equipamento.getInstanceInners()[e.NumeroInner].ComandoEsperado))
            {
                Equipamento.getInstanceInners()[e.NumeroInner].processoFinalizado = true;
                Equipamento.getInstanceInners()[e.NumeroInner].resultadoProcessoFinalizado = true;
            }
        }

        private void innerInterface_Nack(object sender, Nack e)
        {
            // A Nack ends the wait as failed.
            if ((Equipamento.getInstanceInners()[e.NumeroInner].NumeroInnerAguardando == e.NumeroInner) && (e.Comando == Equipamento.getInstanceInners()[e.NumeroInner].ComandoEsperado))
            {
                Equipamento.getInstanceInners()[e.NumeroInner].resultadoProcessoFinalizado = false;
                Equipamento.getInstanceInners()[e.NumeroInner].processoFinalizado = true;
            }
        }

        private void innerInterface_Data(object sender, Data e)
        {
            // A matching Data reply ends the wait as successful and leaves its packet in
            // comandoDados for ReceiveData to take.
            if ((Equipamento.getInstanceInners()[e.NumeroInner].NumeroInnerAguardando == e.NumeroInner) && (e.Comando == Equipamento.getInstanceInners()[e.NumeroInner].ComandoEsperado))
            {
                Equipamento.getInstanceInners()[e.NumeroInner].resultadoProcessoFinalizado = true;
                Equipamento.getInstanceInners()[e.NumeroInner].processoFinalizado = true;
                Equipamento.getInstanceInners()[e.NumeroInner].comandoDados = e.Pacote;
            }
        }

        private void innerInterface_Timeout(object sender, TimeoutInner e)
        {
            try
            {
                // A matching timeout ends the wait as failed; lookup errors are logged with the
                // terminal number.
                if ((Equipamento.getInstanceInners()[e.NumeroInner].NumeroInnerAguardando == e.NumeroInner) && (e.Comando == Equipamento.getInstanceInners()[e.NumeroInner].ComandoEsperado))
                {
                    Equipamento.getInstanceInners()[e.NumeroInner].resultadoProcessoFinalizado = false;
                    Equipamento.getInstanceInners()[e.NumeroInner].processoFinalizado = true;
                }
            }
            catch (Exception exception)
            {
                Exception ex = new Exception(exception.Message + " -> Inner: " + e.NumeroInner);
                Utils.GravarErros(ex);
            }
        }

        /// <summary>
        /// Stores a copy of the ticket packet. A first byte of 1 queues it as online. Any other
        /// value makes it an offline record keyed by its read pointer, the hex of bytes 0x10 and
        /// 0x11, so bytes 0x01 and 0x2A give "012A". An offline ticket whose read pointer is
        /// already queued is dropped as a duplicate.
        /// </summary>
        private void innerInterface_Ticket(object sender, Ticket e)
        {
            try
            {
                ListasRegistrosClient listaBilhetes;
                RegistrosOffLine item;
                byte[] bilhete = new byte[e.Pacote.Length];
                Array.Copy(e.Pacote, 0, bilhete, 0, bilhete.Length);
                listaBilhetes = BlockingInterface.colecaoDePacotes.Item(e.NumeroInner);
                lock (listaBilhetes)
                {
                    if (e.Pacote[0] == 1)
                    {
                        listaBilhetes.RegistrosOnLine.Add(new RegistrosOnLine { BilheteOnLine = bilhete, NumeroInner = e.NumeroInner });
                    }
                    else if (!listaBilhetes.RegistroOffLine.Exists(reg => reg.EnderecoPonteiroLeitura == (bilhete[0x10].ToString("X2") + bilhete[0x11].ToString("X2"))))
                    {
                        item = new RegistrosOffLine();
                        item.NumeroInner = e.NumeroInner;
                        item.BilheteOffLine = bilhete;
                        item.EnderecoPonteiroLeitura = bilhete[0x10].ToString("X2") + bilhete[0x11].ToString("X2");
                        item.EnderecoPonteiroEscrita = bilhete[0x12].ToString("X2") + bilhete[0x13].ToString("X2");
                        listaBilhetes.RegistroOffLine.Add(item);
                        // Adding a new offline record also purges the records already marked read.
                        listaBilhetes.RegistroOffLine.RemoveAll(a => a.Lido);
                    }
                }
            }
            catch (Exception exception)
            {
                Utils.GravarErros(exception);
            }
        }

        /// <summary>
        /// Detaches the seven handlers added by InicializarEventos; any failure is logged.
        /// </summary>
        private void FinalizarEventos()
        {
            try
            {
                this.innerInterface.OnConnected -= new EventHandler<Connected>(this.innerInterface_Connected);
                this.innerInterface.OnDisconnected -= new EventHandler<Disconnected>(this.innerInterface_Disconnected);
                this.innerInterface.OnAck -= new EventHandler<Ack>(this.innerInterface_Ack);
                this.innerInterface.OnNack -= new EventHandler<Nack>(this.innerInterface_Nack);
                this.innerInterface.OnData -= new EventHandler<Data>(this.innerInterface_Data);
                this.innerInterface.OnTimeout -= new EventHandler<TimeoutInner>(this.innerInterface_Timeout);
                this.innerInterface.OnTicket -= new EventHandler<Ticket>(this.innerInterface_Ticket);
            }
            catch (Exception exception)
            {
                Utils.GravarErros(exception);
            }
        }

        public bool Conectado(int numeroInner)
        {
            return this.innerInterface.Conectado(numeroInner);
        }

        ~BlockingInterface()
        {
            // Runs when the object is finalized; it detaches the handlers but does not call
            // FinishComm.
            this.FinalizarEventos();
        }

        /// <summary>
        /// Shared by every instance and null until InitComm runs. It holds one
        /// ListasRegistrosClient per terminal number, and that object is also the lock for its
        /// lists.
        /// </summary>
        private static CollectionClients colecaoDePacotes;
    }
}
