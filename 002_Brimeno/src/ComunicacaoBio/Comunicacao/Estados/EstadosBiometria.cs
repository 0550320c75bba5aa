/*
 * Two states for a generic data exchange. SolicitaDados records when the wait started and sets
 * Espera as the current state with EstadoTratarDados next. Only then does it ask the communication
 * layer for inner.TamamanhoDados bytes for inner.Comando, passing the result to ValidarRetorno.
 * EstadoTratarDados returns the inner to ManterConexao and raises the data event with the received
 * packet; each state is a single lazily created instance.
 */
using System;
using Brimeno.ComunicacaoBio.Entidades;

namespace Brimeno.ComunicacaoBio.Comunicacao.Estados
{
    public class SolicitaDados : EstadoInner
    {
        private static SolicitaDados instance;

        public new static SolicitaDados getInstance()
        {
            instance = instance == null ? new SolicitaDados() : instance;
            return instance;
        }

        public override void Processar(EquipamentoInner inner)
        {
            inner.AguardaComando = DateTime.Now;
            inner.EstadoAtual = Espera.getInstance();
            inner.ProximoEstado = EstadoTratarDados.getInstance();
            ValidarRetorno(Maquina.getInstance().comunicacao.ReceberDados(inner.Numero, inner.Comando, inner.TamamanhoDados), inner, this);
        }
    }

    public class EstadoTratarDados : EstadoInner
    {
        private static EstadoTratarDados instance;

        public new static EstadoTratarDados getInstance()
        {
            instance = instance == null ? new EstadoTratarDados() : instance;
            return instance;
        }

        public override void Processar(EquipamentoInner inner)
        {
            inner.EstadoAtual = ManterConexao.getInstance();
            InterfaceBio.getInstance().RaiseDados(inner.Numero, inner.Comando, inner.Pacote);
        }
    }
}
