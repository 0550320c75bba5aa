using System;
using Brimeno.ComunicacaoBio.Entidades;
using Brimeno.Inner.Interface;
using System.Windows.Forms;

namespace Brimeno.ComunicacaoBio.Comunicacao
{
    /// <summary>
    /// Classe para realizar a comunicação com o inner.
    /// </summary>
    public class ComunicacaoInner
    {

        #region Atributos

        /// <summary>
        /// Classe InnerInterface  para comunicar com o inner.
        /// </summary>
        private InnerInterface innerInterface;

        #endregion

        #region Metodos publicos

        /// <summary>
        /// Objeto InnerInterface utilizado na comunicação com o inner.
        /// </summary>
        public InnerInterface InnerInterface
        {
            get { return innerInterface; }
            set { innerInterface = value; }
        }

        /// <summary>
        /// Abrir porta de comunicação para o inner.
        /// </summary>
        /// <param name="porta">
        /// Porta que será aberto
        /// </param>
        public bool AbrirPortaComunicacao(int porta)
        {
            // Closing first means reopening a port that is already open restarts the link instead
            // of stacking a second session.
            innerInterface.FinishComm();
            return innerInterface.InitComm(porta);
        }

        /// <summary>
        /// Fechar porta de comunicação.
        /// </summary>
        public void FecharPortaComunicacao()
        {
            innerInterface.FinishComm();
        }

        /// <summary>
        /// Receber dados de forma sincrona
        /// </summary>
        /// <param name="inner">
        /// Identificação do inner a receber os dados
        /// </param>
        /// <param name="cmd">
        /// Comando a ser enviado.
        /// </param>
        /// <param name="tamanhoDados">
        /// Tamanho dos dados a receber.
        /// </param>
        public bool ReceberDados(int inner, byte cmd, int tamanhoDados)
        {
            return innerInterface.ReceiveData(inner, cmd, tamanhoDados);
        }

        /// <summary>
        /// Enviar dados de forma sincrona.
        /// </summary>
        /// <param name="inner">
        /// Identificação do inner a receber o comando
        /// </param>
        /// <param name="cmd">
        /// Comando a ser enviado.
        /// </param>
        /// <param name="buffer">
        /// array de Bytes a ser enviado.
        /// </param>
        /// <param name="pacote">
        /// Identificação do Pacote.
        /// </param>
        public bool EnviarDados(int inner, byte cmd, byte[] buffer, byte pacote)
        {
            return innerInterface.SendData(inner, cmd, ref buffer, pacote);
        }

        /// <summary>
        /// Enviar dados de forma sincrona, com Buffer vazio
        /// </summary>
        /// <param name="cmd">
        /// Comando a ser enviado.
        /// </param>
        /// <param name="inner">
        /// Identificação do Inner a receber o Comando..
        /// </param>
        public bool EnviarDados(int inner, byte cmd)
        {
            // A zero-length array rather than null, since SendData takes the buffer by ref.
            byte[] buffer = new byte[0];
            return innerInterface.SendData(inner, cmd, ref buffer, 0);
        }

        /// <summary>
        /// Responde Ack para inner.
        /// </summary>
        /// <param name="inner">
        /// Identificação do Inner a receber o comando
        /// </param>
        public bool ResponderAck(int inner)
        {
            byte cmd = ComandoAck;
            bool res = false;
            res = innerInterface.SendResponse(inner, cmd);
            return res;
        }

        #endregion

        #region Construtores

        /// <summary>
        /// Construtor da classe por default do C# .
        /// </summary>
        public ComunicacaoInner()
        {
            innerInterface = new InnerInterface();
        }

        /// <summary>
        /// Construtor da classe que recebe o objeto do InnerInterface, ou instancia um novo quando nulo.
        /// </summary>
        /// <param name="innerInterface">
        /// Objeto InnerInterface a ser utilizado.
        /// </param>
        public ComunicacaoInner(ref InnerInterface innerInterface)
        {

            if (innerInterface == null)
            {
                this.innerInterface = new InnerInterface();
            }
            else
            {
                this.innerInterface = innerInterface;
            }
        }

        #endregion

        #region Outros

        //
        // Summary:
        //     Registra os eventos do InnerInterface.
        public void Inicializar()
        {
            // Handlers are attached to the interface held by the Maquina singleton, not
            // necessarily to this instance's field, so both must refer to the same object for
            // events to reach these methods.
            Maquina.getInstance().comunicacao.innerInterface.OnAck += new EventHandler<Ack>(innerInterface_OnAck);
            Maquina.getInstance().comunicacao.innerInterface.OnConnected += new EventHandler<Connected>(innerInterface_OnConnected);
            Maquina.getInstance().comunicacao.innerInterface.OnData += new EventHandler<Data>(innerInterface_OnData);
            Maquina.getInstance().comunicacao.innerInterface.OnDisconnected += new EventHandler<Disconnected>(InnerInterface_OnDisconnected);
            Maquina.getInstance().comunicacao.innerInterface.OnNack += new EventHandler<Nack>(InnerInterface_OnNack);
            Maquina.getInstance().comunicacao.innerInterface.OnTicket += new EventHandler<Ticket>(innerInterface_OnTicket);
            Maquina.getInstance().comunicacao.innerInterface.OnTimeout += new EventHandler<TimeoutInner>(innerInterface_OnTimeout);
        }

        //
        // Summary:
        //     Remove os eventos registrados no InnerInterface.
        public void DestruirEventos()
        {
            // Removal works because a new delegate to the same method and target compares equal to
            // the one added in Inicializar.
            Maquina.getInstance().comunicacao.innerInterface.OnAck -= new EventHandler<Ack>(innerInterface_OnAck);
            Maquina.getInstance().comunicacao.innerInterface.OnConnected -= new EventHandler<Connected>(innerInterface_OnConnected);
            Maquina.getInstance().comunicacao.innerInterface.OnData -= new EventHandler<Data>(innerInterface_OnData);
            Maquina.getInstance().comunicacao.innerInterface.OnDisconnected -= new EventHandler<Disconnected>(InnerInterface_OnDisconnected);
            Maquina.getInstance().comunicacao.innerInterface.OnNack -= new EventHandler<Nack>(InnerInterface_OnNack);
            Maquina.getInstance().comunicacao.innerInterface.OnTicket -= new EventHandler<Ticket>(innerInterface_OnTicket);
            Maquina.getInstance().comunicacao.innerInterface.OnTimeout -= new EventHandler<TimeoutInner>(innerInterface_OnTimeout);
        }

        //
        // Summary:
        //     Evento Timeout, levantado apos enviar um comando o inner sem
        //     receber resposta.
        //
        // Parameters:
        //   sender:
        //     Objeto passado pelo método sender
        //
        //   e:
        //     Informações passado pelo evento
        private void innerInterface_OnTimeout(object sender, TimeoutInner e)
        {
            EquipamentoInner inner = Maquina.getInstance().ListInner.Find((EquipamentoInner a) => a.Numero == e.NumeroInner);
            if (inner != null)
            {
                // Post-increment compares the count before adding one, so the error is raised only
                // once the counter has already passed 3, from the fifth timeout on; until then the
                // previous state is restored so the command is repeated.
                if (inner.TentativasTimeout++ > 3)
                {
                    InterfaceBio.getInstance().RaiseErro(inner.Numero, 5, "Recebeu timeout do Inner", "");
                }
                else
                {
                    // With no previous state the current state is kept as it is.
                    inner.EstadoAtual = ((inner.EstadoAnterior == null) ? inner.EstadoAtual : inner.EstadoAnterior);
                }
            }
        }

        //
        // Summary:
        //     Evento para receber ticket.
        //
        // Parameters:
        //   sender:
        //     Objeto passado pelo método sender.
        //
        //   e:
        //     Informações passado pelo evento.
        private void innerInterface_OnTicket(object sender, Ticket e)
        {
            EquipamentoInner inner = Maquina.getInstance().ListInner.Find((EquipamentoInner a) => a.Numero == e.NumeroInner);
            // Only 22-byte packets whose first byte marks a biometric request become tickets; any
            // other packet is dropped here.
            if (inner != null && e.Pacote.Length == 22 && e.Pacote[0] == OrigemRequisicaoBiometrica)
            {
                inner.BilhetesBio.Add(GerarBilheteBio(e.Pacote));
            }
            // A 16-byte packet is acknowledged explicitly and flagged, so the caller knows the ack
            // was already sent.
            if (e.Pacote.Length == 16)
            {
                ResponderAck(e.NumeroInner);
                e.RespondeuAck = true;
            }
        }

        private void InnerInterface_OnNack(object sender, Nack e)
        {
            EquipamentoInner inner = Maquina.getInstance().ListInner.Find((EquipamentoInner a) => a.Numero == e.NumeroInner);
            if (inner != null)
            {
                InterfaceBio.getInstance().RaiseErro(e.NumeroInner, 6, "O inner em comunicação recebeu um comando no formato errado", "");
            }
        }

        //
        // Summary:
        //     Envento para desconexao de algun inner.
        //
        // Parameters:
        //   sender:
        //     Objeto passado pelo método sender.
        //
        //   e:
        //     Informações passado pelo evento.
        private void InnerInterface_OnDisconnected(object sender, Disconnected e)
        {
            EquipamentoInner inner = Maquina.getInstance().ListInner.Find((EquipamentoInner a) => a.Numero == e.NumeroInner);
            if (inner != null)
            {

            }
        }

        //
        // Summary:
        //     Evento disparado pela DLL ao receber dados do inner.
        //
        // Parameters:
        //   sender:
        //     Objeto passado pelo método sender.
        //
        //   e:
        //     Informações passado pelo evento.
        private void innerInterface_OnData(object sender, Data e)
        {
            EquipamentoInner inner = Maquina.getInstance().ListInner.Find((EquipamentoInner a) => a.Numero == e.NumeroInner);
            if (inner != null)
            {
                // The packet is stored before the state changes so the next state or the
                // direct-response handler can read it.
                inner.Pacote = e.Pacote;

                if (inner.Direto)
                {
                    // A direct response is handed to the current request only when the previous
                    // state was SolicitarResposta; in every direct case the terminal then goes
                    // back to keeping the link alive. Under the machine's lock, so its loop never
                    // runs the state the handler sets in between.
                    lock (Maquina.getInstance())
                    {
                        if (inner.EstadoAnterior is Estados.SolicitarResposta)
                        {
                            inner.requisicao.TratarRespostaDireta(inner);
                        }
                        inner.EstadoAtual = Estados.ManterConexao.getInstance();
                    }
                    // Raises an event with the packet as hyphen-separated hex text; an empty
                    // packet gives an empty string.
                    InterfaceBio.getInstance().RaiseComandoDireto(e.NumeroInner, e.Comando, BitConverter.ToString(e.Pacote, 0));
                }
                else
                {
                    inner.EstadoAtual = inner.ProximoEstado;
                    // A reply counts as success, so the send and timeout retry counters start over.
                    inner.TentativasEnvioComando = 0;
                    inner.TentativasTimeout = 0;
                }
            }


        }

        //
        // Summary:
        //     Evento para receber conexão dos Innners.
        //
        // Parameters:
        //   sender:
        //     Objeto passado pelo método sender.
        //
        //   e:
        //     Informações passado pelo evento.
        private void innerInterface_OnConnected(object sender, Connected e)
        {
            EquipamentoInner inner;
            try
            {
                // Every connect resets the shared wait time and marks the machine connected, even
                // when the terminal number is not in the list.
                Maquina.getInstance().TempoEspera = 11;
                Maquina.getInstance().Conectado = true;
                inner = Maquina.getInstance().ListInner.Find((EquipamentoInner a) => a.Numero == e.NumeroInner);
                if (inner != null)
                {
                    // Starts the idle timer for this terminal from the moment of connection.
                    inner.AguardaComando = DateTime.Now;
                    inner.EstadoAtual = Estados.ManterConexao.getInstance();
                }
                InterfaceBio.getInstance().RaiseConectado(e.NumeroInner);
            }
            catch (Exception)
            {
            }
        }

        //
        // Summary:
        //     Evento Ack, retorno de um comando Executado pelo inner, sendo que apos esse
        //     evento sera executar uma acao.
        //
        // Parameters:
        //   sender:
        //     Objeto passado pelo método sender.
        //
        //   e:
        //     Informações passado pelo evento.
        private void innerInterface_OnAck(object sender, Ack e)
        {
            EquipamentoInner inner;
            try
            {
                inner = Maquina.getInstance().ListInner.Find((EquipamentoInner a) => a.Numero == e.NumeroInner);
                // Acks for command 10 and acks from unknown terminals leave the state unchanged.
                if (inner != null && e.Comando != 10)
                {
                    inner.TentativasEnvioComando = 0;
                    inner.TentativasTimeout = 0;
                    // The ping timer restarts only when the ack answers an online ping that was
                    // followed by the usual post-ping state.
                    if (inner.EstadoAnterior is Estados.PingOnline && inner.ProximoEstado == inner.EstadoSubsequentePingOnLine)
                    {
                        inner.AguardaPingOnLine = DateTime.Now;
                    }
                    if (inner.Direto)
                    {
                        inner.EstadoAtual = Estados.ManterConexao.getInstance();
                        // The request text is added only when a request is attached, so a null
                        // requisicao gives the bare "Recebeu ACK" message.
                        InterfaceBio.getInstance().RaiseComandoDireto(e.NumeroInner, e.Comando, "Recebeu ACK " + ((inner.requisicao != null) ? " da Requisição " + inner.requisicao.ToString() : ""));
                    }
                    else
                    {
                        inner.EstadoAtual = inner.ProximoEstado;
                    }
                }
                else
                {
                    Console.WriteLine("Parou");
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Gerar Bilhete de Biometria
        /// </summary>
        /// <param name="dados">
        /// Dados a converter em bilhete.
        /// </param>
        /// <returns>
        /// Entidade com os dados.
        /// </returns>
        private BilheteBio GerarBilheteBio(byte[] dados)
        {
            BilheteBio bil = new BilheteBio();
            // Layout: byte 0 is the origin, byte 1 the request, byte 2 the response, and the
            // Retorno takes the 19 bytes that follow, from byte 3 to the end.
            bil.Requisicao = Convert.ToInt32(dados.GetValue(1));
            int pos = 2;
            bil.Resposta = dados[pos];
            for (int i = 0; i < bil.Retorno.Length; i++)
            {
                pos = pos + 1;
                bil.Retorno[i] = dados[pos];
            }
            return bil;
        }

        #endregion

        #region ConstantesGlobais

        private const int ComandoAck = 6;
        /// <summary>
        /// The ticket handler checks these sizes as literal 22 and 16 rather than through these
        /// names.
        /// </summary>
        private const int BYTES_BILHETE_ONLINE = 22;
        private const int BYTES_BILHETE_OFFLINE = 16;
        private const int OrigemRequisicaoBiometrica = 13;

        #endregion



    }
}
