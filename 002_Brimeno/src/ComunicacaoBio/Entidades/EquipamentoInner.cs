/*
 * Holds the per-inner data that the communication states read and write: its number, retry
 * counters, packets in and out, the current, previous and next states, timing marks and the
 * collected biometric tickets. States such as SolicitarFirmware set EstadoAtual, ProximoEstado and
 * EstadoAnterior before a call. Espera resets TentativasEnvioComando and compares AguardaComando
 * with the machine's wait time. The objeto dictionary maps string keys to biometric handlers and
 * is filled only by CarregarObjetoBioMetrico.
 */
using System;
using System.Collections.Generic;
using Brimeno.ComunicacaoBio.Comunicacao.Estados;
using Brimeno.ComunicacaoBio.Biometria;
using Brimeno.ComunicacaoBio.Biometria.Requisicao;
using Brimeno.ComunicacaoBio.Enumeradores;

namespace Brimeno.ComunicacaoBio.Entidades
{
    public class EquipamentoInner
    {

        /// <summary>
        /// Stamps AguardaComando with the creation time, so Espera's timeout counts from here.
        /// Creates an empty ticket list and an empty handler dictionary, which stays empty until
        /// CarregarObjetoBioMetrico runs.
        /// </summary>
        public EquipamentoInner()
        {
            aguardaComando = DateTime.Now;
            bilhetesBio = new List<BilheteBio>();
            objeto = new Dictionary<string, Biometria.Biometria>();
        }


        /// <summary>
        /// Adds seven fixed entries with Dictionary.Add, which throws ArgumentException on a
        /// repeated key, so a second call on the same instance fails at the first entry. FimLight
        /// sets Light only on the three emulated entries.
        /// </summary>
        public void CarregarObjetoBioMetrico(bool FimLight)
        {
            this.objeto.Add("100", new BiometriaNitgenAntiga { Light = FimLight, Emulado =true });
            this.objeto.Add("300", new BiometriaNitgenAntiga { Light = FimLight, Emulado = true });
            this.objeto.Add("410", new BiometriaNitgenAntiga { Light = FimLight, Emulado = true });
            // Same type as the three entries above, but fixed to Light false and not emulated,
            // whatever FimLight is.
            this.objeto.Add("510", new BiometriaNitgenAntiga { Light = false, Emulado = false });

            // Each of the last three keys maps to its own handler type, created with default
            // settings.
            this.objeto.Add("610", new BiometriaNitgen()); 
            this.objeto.Add("611", new BiometriaCama());
            this.objeto.Add("612", new BiometriaSagem());
        }

        int numero;
        public int Numero
        {
            get { return numero; }
            set { numero = value; }
        }

        int quantidadeDigitos;
        public int QuantidadeDigitos
        {
            get { return quantidadeDigitos; }
            set { quantidadeDigitos = value; }
        }

        /// <summary>
        /// Espera sets this back to zero on every pass.
        /// </summary>
        int tentativasEnvioComando;
        public int TentativasEnvioComando
        {
            get { return tentativasEnvioComando; }
            set { tentativasEnvioComando = value; }
        }

        int tentativasTimeout;
        public int TentativasTimeout
        {
            get { return tentativasTimeout; }
            set { tentativasTimeout = value; }
        }

        int tamanhoDados;
        public int TamamanhoDados
        {
            get { return tamanhoDados; }
            set { tamanhoDados = value; }
        }

        int tempoManterConexao;
        public int TempoManterConexao
        {
            get { return tempoManterConexao; }
            set { tempoManterConexao = value; }
        }

        int versaoFirmware;
        public int VersaoFirmware
        {
            get { return versaoFirmware; }
            set { versaoFirmware = value; }
        }

        int tipoBiometria;
        public int TipoBiometria
        {
            get { return tipoBiometria; }
            set { tipoBiometria = value; }
        }

        int biometrico;
        public int Biometrico
        {
            get { return biometrico; }
            set { biometrico = value; }
        }

        byte[] pacote;
        public byte[] Pacote
        {
            get { return pacote; }
            set { pacote = value; }
        }

        byte[] pacoteEnvio;
        public byte[] PacoteEnvio
        {
            get { return pacoteEnvio; }
            set { pacoteEnvio = value; }
        }

        byte comandoEnvio;
        public byte ComandoEnvio
        {
            get { return comandoEnvio; }
            set { comandoEnvio = value; }
        }

        byte _comando;
        public byte Comando
        {
            get { return _comando; }
            set { _comando = value; }
        }

        /// <summary>
        /// The state whose Processar handles this inner. SolicitarFirmware sets it to Espera while
        /// a reply is awaited.
        /// </summary>
        EstadoInner estadoAtual;
        public EstadoInner EstadoAtual
        {
            get { return estadoAtual; }
            set { estadoAtual = value; }
        }

        /// <summary>
        /// SolicitarFirmware stores itself here before it hands control to Espera.
        /// </summary>
        EstadoInner estadoAnterior;
        public EstadoInner EstadoAnterior
        {
            get { return estadoAnterior; }
            set { estadoAnterior = value; }
        }

        /// <summary>
        /// The state queued to follow the wait; for example, SolicitarFirmware queues
        /// TratarFirmware.
        /// </summary>
        EstadoInner proximoEstado;
        public EstadoInner ProximoEstado
        {
            get { return proximoEstado; }
            set { proximoEstado = value; }
        }

        EstadoInner estadoProcesso;
        public EstadoInner EstadoProcesso
        {
            get { return estadoProcesso; }
            set { estadoProcesso = value; }
        }

        EstadoInner estadoSubsequente;
        public EstadoInner EstadoSubsequente
        {
            get { return estadoSubsequente; }
            set { estadoSubsequente = value; }
        }

        /// <summary>
        /// Backs EstadoSubsequentePingOnLine, even though the field name differs.
        /// </summary>
        EstadoInner estadoSubsequenteStatus;
        public EstadoInner EstadoSubsequentePingOnLine
        {
            get { return estadoSubsequenteStatus; }
            set { estadoSubsequenteStatus = value; }
        }

        AbstractRequisicao _requisicao;
        public AbstractRequisicao requisicao
        {
            get { return _requisicao; }
            set { _requisicao = value; }
        }

        /// <summary>
        /// Starts as an empty list from the constructor. The setter can replace it with any list,
        /// including null.
        /// </summary>
        List<BilheteBio> bilhetesBio;
        public List<BilheteBio> BilhetesBio
        {
            get { return bilhetesBio; }
            set { bilhetesBio = value; }
        }
        DateTime aguardaPingOnLine;

        public DateTime AguardaPingOnLine
        {
            get { return aguardaPingOnLine; }
            set { aguardaPingOnLine = value; }
        }

        Biometria.Biometria _biometria;

        public Biometria.Biometria biometria
        {
            get { return _biometria; }
            set { _biometria = value; }
        }

        /// <summary>
        /// The reference time for Espera's timeout. Espera restamps it each time the timeout fires.
        /// </summary>
        private DateTime aguardaComando;
        public DateTime AguardaComando
        {
            get { return aguardaComando; }
            set { aguardaComando = value; }
        }

        private DateTime aguardaRequisicao;
        public DateTime AguardaRequisicao
        {
            get { return aguardaRequisicao; }
            set { aguardaRequisicao = value; }
        }

        DateTime tempoSolicitarRespostaBio;
        public DateTime TempoSolicitarRespostaBio
        {
            get { return tempoSolicitarRespostaBio; }
            set { tempoSolicitarRespostaBio = value; }
        }

        RequisicaoBiometrica _tipoRequisicao;
        public RequisicaoBiometrica TipoRequisicao
        {
            get { return _tipoRequisicao; }
            set { _tipoRequisicao = value; }
        }

        string _mensagemPadrao;
        public string MensagemPadrao
        {
            get { return _mensagemPadrao; }
            set { _mensagemPadrao = value; }
        }

        bool online;
        public bool Online
        {
            get { return online; }
            set { online = value; }
        }

        bool direto;
        public bool Direto
        {
            get { return direto; }
            set { direto = value; }
        }


        /// <summary>
        /// For Numero 3 this returns "Inner número 3".
        /// </summary>
        public override string ToString()
        {
            return "Inner número " + this.Numero;
        }

        /// <summary>
        /// Its keys are the strings added in CarregarObjetoBioMetrico. The constructor creates it
        /// empty.
        /// </summary>
        Dictionary<String, Biometria.Biometria> _objeto;
        public Dictionary<String, Biometria.Biometria>  objeto
        {
            get { return _objeto; }
            set { _objeto = value; }
        }
    }
}
