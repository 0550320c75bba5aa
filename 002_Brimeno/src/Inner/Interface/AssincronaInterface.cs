/*
 * Keeps, per inner number, the replies and online tickets raised by an InnerInterface so callers
 * can poll for them. InicializarEventos hooks the interface's events. Ack, Nack, Data and Timeout
 * append to a shared response list that VerificaRetorno consumes. Tickets whose first byte is 0x01
 * go into that inner's ListasRegistrosClient in CollectionClients, which ReceiveData pops for
 * command 0xCF. Other sends and receives go to the InnerInterface or to the inner's own client in
 * Equipamento, and both stores are static, shared by every instance.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Brimeno.Inner.Comunicacao;
using Brimeno.Inner.Estados;

#endregion

namespace Brimeno.Inner.Interface
{
    public class CollectionClients
    {
        /// <summary>
        /// The dictionary is keyed by inner number, and every access except CountInners locks on
        /// the dictionary itself.
        /// </summary>
        private IDictionary<Int32, ListasRegistrosClient> envelope;

        public CollectionClients()
        {
            envelope = new Dictionary<Int32, ListasRegistrosClient>();
        }

        ~CollectionClients()
        {
            envelope = null;
        }

        /// <summary>
        /// A number already present keeps its first list, and the new one is dropped.
        /// </summary>
        public void Adicionar(ListasRegistrosClient carta, int numeroInner)
        {
            lock (envelope)
            {
                if (!envelope.ContainsKey(numeroInner))
                {
                    envelope.Add(numeroInner, carta);
                }
            }
        }

        public void Remover(int numeroInner)
        {
            lock (envelope)
            {
                envelope.Remove(numeroInner);
            }
        }

        public void Apagar()
        {
            lock (envelope)
            {
                envelope.Clear();
            }
        }

        /// <summary>
        /// This is a get-or-create: an unknown number gets an empty list. Adicionar takes the same
        /// lock again, which works because a thread may re-enter a monitor it already holds. Any
        /// exception is logged and null is returned, which callers must handle.
        /// </summary>
        public ListasRegistrosClient Item(int numeroInner)
        {
            try
            {
                lock (envelope)
                {
                    if (envelope.ContainsKey(numeroInner))
                    {
                        return (envelope[numeroInner]);
                    }
                    Adicionar(new ListasRegistrosClient(), numeroInner);
                    return envelope[numeroInner];
                }
            }
            catch (Exception e)
            {
                Utils.GravarErros(e);
                return null;
            }
        }

        public int CountInners()
        {
            return envelope.Count;
        }
    }

    public class AssincronaInterface
    {
        private InnerInterface innerInterface;

        private EstadoClienteAbstract estadoAtual = Criado.getInstance();
        /// <summary>
        /// The field is static but every constructor reassigns it, so creating another
        /// AssincronaInterface replaces the client lists seen by all instances.
        /// </summary>
        private static CollectionClients envelope;
        private bool conectado;

        public bool Conectado
        {
            get { return conectado; }
            set { conectado = value; }
        }

        #region Construtoes

        public AssincronaInterface()
        {
            envelope = new CollectionClients();
            innerInterface = new InnerInterface();
            InicializarEventos();
        }

        ~AssincronaInterface()
        {
            FinalizarEventos();
        }

        #endregion

        #region Métodos de interface do Inner

        public bool InitComm(int porta)
        {
            return innerInterface.InitComm(porta);
        }

        public bool InitComm()
        {
            return innerInterface.InitComm(3570);
        }

        public bool FinishComm()
        {
            try
            {
                return innerInterface.FinishComm();
            }
            catch (Exception e)
            {
                Utils.GravarErros(e);
                return false;
            }
        }

        /// <summary>
        /// The ref array is replaced by the result of Utils.VerificaPacote before the inner is
        /// looked up, so the caller gets it back even when false is returned. A pending socket
        /// error mark for this inner is cleared, and the send goes through the inner's own client
        /// rather than through innerInterface.
        /// </summary>
        public bool SendData(int numeroInner, byte comando, ref byte[] pacote, byte numeroPacote)
        {
            pacote = Utils.VerificaPacote(pacote);
            if (Equipamento.getInstanceInners().ContainsKey(numeroInner))
            {
                if (Equipamento.getInstaceErrosSocket().Contains(numeroInner))
                {
                   Equipamento.getInstaceErrosSocket().Remove(numeroInner);
                }
                return Equipamento.getInstanceInners()[numeroInner].InnerAtual.SendData(numeroInner, comando, pacote, numeroPacote);
            }
            return false;
        }

        /// <summary>
        /// Sends through innerInterface, but only for inners registered in Equipamento; otherwise
        /// returns false.
        /// </summary>
        public bool SendData(int numeroInner, byte comando, ref byte[] pacote)
        {
            if (Equipamento.getInstanceInners().ContainsKey(numeroInner))
            {
                return innerInterface.SendData(numeroInner, comando, ref pacote);
            }
            return false;
        }

        /// <summary>
        /// Looking up envelope creates an empty list for this number even when the inner is not
        /// registered. The result is true only when the inner is registered and innerInterface
        /// accepts the response.
        /// </summary>
        public bool SendResponse(int numeroInner, byte resposta)
        {
            try
            {
                ListasRegistrosClient regs = envelope.Item(numeroInner);
                if (Equipamento.getInstanceInners().ContainsKey(numeroInner))
                {
                    if (innerInterface.SendResponse(numeroInner, resposta))
                    {
                        regs = null;
                        return true;
                    }
                }
                regs = null;
                return false;
            }
            catch (Exception e)
            {
                Utils.GravarErros(e);
                return false;
            }
        }

        /// <summary>
        /// Commands 0xCF and 0xCC are answered from the stored online tickets instead of the
        /// device, and every other command is passed to innerInterface. A null from envelope.Item
        /// makes the regs access throw, which ends in false.
        /// </summary>
        public bool ReceiveData(int numeroInner, byte comando, int tamanhoResposta)
        {
            byte[] pacote = new byte[0];
            ListasRegistrosClient regs = envelope.Item(numeroInner);
            try
            {
                switch (comando)
                {
                    case 0xCF:
                        // The lock is on this, like the ticket handler's, so no ticket is added
                        // while the oldest one is removed; the method reports whether a ticket was
                        // there.
                        lock (this)
                        {
                            if (regs.RegistrosOnLine.Count > 0)
                            {
                                regs.RegistrosOnLine.RemoveAt(0);
                                return true;
                            }
                        }
                        return false;
                    case 0xCC:
                        // For 0xCC the method only checks for a pending ticket and answers with
                        // 0x06; the ticket stays in the list until a 0xCF.
                        if (regs.RegistrosOnLine.Count > 0)
                        {
                            SendResponse(numeroInner, 0x06);
                            return true;
                        }
                        return false;
                    default:
                        return innerInterface.ReceiveData(numeroInner, comando, tamanhoResposta);
                }
            }
            catch (Exception e)
            {
                Utils.GravarErros(e);
                return false;
            }
            finally
            {
                regs = null;
            }
        }

        /// <summary>
        /// Works like the overload above, but a 0xCF hands the oldest ticket back in pacote before
        /// removing it, and 0xCC always returns false. For other commands pacote stays a new
        /// zero-filled array of tamanhoResposta bytes, and the device's answer is not copied into
        /// it.
        /// </summary>
        public bool ReceiveData(int numeroInner, byte comando, [In] ref byte[] pacote, int tamanhoResposta)
        {
            ListasRegistrosClient regs;
            try
            {
                byte[] resposta = new byte[tamanhoResposta];

                // A negative tamanhoResposta throws here, and the catch returns false.
                pacote = new byte[tamanhoResposta];

                regs = envelope.Item(numeroInner);
                if (regs != null)
                {
                    switch (comando)
                    {
                        case 0xCF:
                            lock (this)
                            {
                                if (regs.RegistrosOnLine.Count > 0)
                                {
                                    pacote = regs.RegistrosOnLine[0].BilheteOnLine;
                                    regs.RegistrosOnLine.RemoveAt(0);
                                    return true;
                                }
                            }
                            return false;
                        case 0xCC:
                            return false;
                        default:
                            return innerInterface.ReceiveData(numeroInner, comando, tamanhoResposta);
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
            finally
            {
                regs = null;
            }
        }

        #endregion

        #region Armazena Repostas

        /// <summary>
        /// The Ack, Nack, Data and Timeout handlers fill this list in arrival order, and
        /// VerificaRetorno drains it.
        /// </summary>
        private static List<RespostaInner> listaResposta = new List<RespostaInner>();

        /// <summary>
        /// Takes the oldest stored response for this inner and command and removes it. ACK or Data
        /// returns true, NACK or Timeout returns false, and pacote is set to its packet either way.
        /// valido tells whether a response was found. For example, with a Timeout and then an ACK
        /// stored for inner 5 and the same command, the first call returns false and the second
        /// returns true. An unregistered inner gives valido true with false; an exception gives
        /// valido false.
        /// </summary>
        public bool VerificaRetorno(int numeroInner, byte comando, ref byte[] pacote, ref bool valido)
        {
            IEnumerable<RespostaInner> achados;
            try
            {
                if (Equipamento.getInstanceInners().ContainsKey(numeroInner))
                {
                    lock (listaResposta)
                    {
                        achados = listaResposta.Where(a => ((a.Comando == comando) && (a.NumeroInner == numeroInner)));
                        if (achados.Count() > 0)
                        {
                            valido = true;
                            // Removing from the list while the Where query is enumerated works
                            // only because every branch returns on the first item.
                            foreach (RespostaInner ri in achados)
                            {
                                pacote = ri.Pacote;
                                if ((ri.Resposta == RespostaInner.Respostas.ACK) || (ri.Resposta == RespostaInner.Respostas.Data))
                                {
                                    listaResposta.Remove(ri);
                                    return true;
                                }
                                else
                                {
                                    listaResposta.Remove(ri);
                                    return false;
                                }
                            }
                        }
                        else
                        {
                            valido = false;
                            return false;
                        }
                    }
                }
                valido = true;
                return false;
            }
            catch
            {
                valido = false;
                return false;
            }
        }

        #endregion

        #region Eventos do InnerInterface

        private void innerInterface_Connected(object sender, Connected e)
        {
            // A reconnecting inner keeps its existing list, since Adicionar ignores duplicates.
            envelope.Adicionar(new ListasRegistrosClient(), e.NumeroInner);
            conectado = true;
        }

        private void innerInterface_Disconnected(object sender, Disconnected e)
        {
            // The inner is dropped from Equipamento and its unread responses are discarded, but
            // its ticket list in envelope stays.
            if (Equipamento.getInstanceInners().ContainsKey(e.NumeroInner))
            {
                Equipamento.getInstanceInners().Remove(e.NumeroInner);
            }

            lock (listaResposta)
            {
                listaResposta.RemoveAll(a => (a.NumeroInner == e.NumeroInner));
            }
        }

        private void innerInterface_Ack(object sender, Ack e)
        {
            lock (listaResposta)
            {
                listaResposta.Add(new RespostaInner { Comando = e.Comando, Pacote = e.Pacote, NumeroInner = e.NumeroInner, Resposta = RespostaInner.Respostas.ACK });
            }

        }

        private void innerInterface_Nack(object sender, Nack e)
        {
            lock (listaResposta)
            {
                listaResposta.Add(new RespostaInner { Comando = e.Comando, Pacote = e.Pacote, NumeroInner = e.NumeroInner, Resposta = RespostaInner.Respostas.NACK });
            }
        }

        private void innerInterface_Data(object sender, Data e)
        {
            lock (listaResposta)
            {
                listaResposta.Add(new RespostaInner { Comando = e.Comando, Pacote = e.Pacote, NumeroInner = e.NumeroInner, Resposta = RespostaInner.Respostas.Data });
            }
        }

        private void innerInterface_Timeout(object sender, TimeoutInner e)
        {
            lock (listaResposta)
            {
                listaResposta.Add(new RespostaInner { Comando = e.Comando, Pacote = e.Pacote, NumeroInner = e.NumeroInner, Resposta = RespostaInner.Respostas.Timeout });
            }
        }

        private void innerInterface_Ticket(object sender, Ticket e)
        {
            byte[] pacote;
            ListasRegistrosClient regs;
            RegistrosOnLine onlines;
            RegistrosOffLine offlines;
            // This uses the same lock as the 0xCF paths of ReceiveData, so adding and taking
            // tickets don't interleave. Only packets whose first byte is 0x01 are stored.
            lock (this)
            {
                pacote = new byte[e.Pacote.Length];
                onlines = new RegistrosOnLine();
                offlines = new RegistrosOffLine();
                System.Array.Copy(e.Pacote, 0, pacote, 0, pacote.Length);

                if(e.Pacote[0] == 0x01)
                {
                    regs = envelope.Item(e.NumeroInner);

                    onlines.BilheteOnLine = e.Pacote;
                    onlines.NumeroInner = e.NumeroInner;
                    regs.RegistrosOnLine.Add(onlines);
                }
                else
                {
                }
            }
        }
        #endregion Eventos do InnerInterface

        #region métodos privados

        /// <summary>
        /// The constructor calls this; calling it again subscribes the handlers twice, so each
        /// response or ticket would be stored twice.
        /// </summary>
        public void InicializarEventos()
        {
            innerInterface.OnConnected += innerInterface_Connected;
            innerInterface.OnDisconnected += innerInterface_Disconnected;
            innerInterface.OnAck += innerInterface_Ack;
            innerInterface.OnNack += innerInterface_Nack;
            innerInterface.OnData += innerInterface_Data;
            innerInterface.OnTimeout += innerInterface_Timeout;
            innerInterface.OnTicket += innerInterface_Ticket;
        }

        /// <summary>
        /// This runs from the finalizer, and any error while unsubscribing is ignored.
        /// </summary>
        private void FinalizarEventos()
        {
            try
            {
                innerInterface.OnConnected -= innerInterface_Connected;
                innerInterface.OnDisconnected -= innerInterface_Disconnected;
                innerInterface.OnAck -= innerInterface_Ack;
                innerInterface.OnNack -= innerInterface_Nack;
                innerInterface.OnData -= innerInterface_Data;
                innerInterface.OnTimeout -= innerInterface_Timeout;
                innerInterface.OnTicket -= innerInterface_Ticket;
            }
            catch
            {
            }
        }

        #endregion
    }
}
