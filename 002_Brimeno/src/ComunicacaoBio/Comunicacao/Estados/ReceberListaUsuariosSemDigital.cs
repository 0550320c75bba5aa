/*
 * State that asks the device for the UsuariosSemDigital list, using the command byte and length
 * held in biometria.UsuariosSemDigital. It then waits in Espera with TratarListaUsuariosSemDigital
 * next, and records itself as EstadoAnterior.
 */
using Brimeno.ComunicacaoBio.Entidades;

namespace Brimeno.ComunicacaoBio.Comunicacao.Estados
{
    public class ReceberListaUsuariosSemDigital : EstadoInner
    {
        private static ReceberListaUsuariosSemDigital instance;

        public static ReceberListaUsuariosSemDigital getInstance()
        {
            instance = instance ?? new ReceberListaUsuariosSemDigital();
            return instance;
        }

        public override void Processar(EquipamentoInner inner)
        {
            inner.EstadoAtual = Espera.getInstance();
            inner.ProximoEstado = TratarListaUsuariosSemDigital.getInstance();
            inner.EstadoAnterior = this;
            ValidarRetorno(Maquina.getInstance().comunicacao.ReceberDados(inner.Numero, inner.biometria.UsuariosSemDigital.ComandoReceive, inner.biometria.UsuariosSemDigital.TamanhoListaReceive), inner, this);
        }
    }
}
