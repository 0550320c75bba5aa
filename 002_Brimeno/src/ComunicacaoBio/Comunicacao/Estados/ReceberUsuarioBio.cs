/*
 * A shared state asks an inner for user data, using the command byte its Biometria supplies and
 * the reply size TamanhoPacoteReceber. It then parks the inner in Espera, with
 * TratarTemplateUsuario to follow and this state to return to.
 */
#region

using Brimeno.ComunicacaoBio.Entidades;
using Brimeno.Inner.Interface;

#endregion

namespace Brimeno.ComunicacaoBio.Comunicacao.Estados
{
    public class ReceberUsuarioBio : EstadoInner
    {
        private byte comando = 0xE7;
        private static ReceberUsuarioBio instance;

        public static ReceberUsuarioBio getInstance()
        {
            instance = instance ?? new ReceberUsuarioBio();
            return instance;
        }

        public override void Processar(EquipamentoInner inner)
        {
            // The one instance serves every inner, so comando is rewritten on each call before
            // use.
            comando = inner.biometria.ComandoReceberUsuarioBio();
            inner.EstadoAtual = Espera.getInstance();
            inner.ProximoEstado = TratarTemplateUsuario.getInstance();
            inner.EstadoAnterior = this;
            ValidarRetorno(Maquina.getInstance().comunicacao.ReceberDados(inner.Numero, comando, inner.biometria.TamanhoPacoteReceber), inner, this);
        }
    }
}
