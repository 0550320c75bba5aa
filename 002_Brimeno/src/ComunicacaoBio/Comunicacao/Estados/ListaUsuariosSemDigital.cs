/*
 * Sends the packet of users without a fingerprint, built by the reader's UsuariosSemDigital object
 * with its own command, and then waits for the reply before finishing.
 */
using Brimeno.ComunicacaoBio.Entidades;
using Brimeno.ComunicacaoBio.Biometria.Usuarios;

namespace Brimeno.ComunicacaoBio.Comunicacao.Estados
{
    public class ListaUsuariosSemDigital : EstadoInner
    {
        /// <summary>
        /// A single shared instance, created on first use, that holds no per-device fields.
        /// </summary>
        private static ListaUsuariosSemDigital instance;

        public static ListaUsuariosSemDigital getInstance()
        {
            instance = instance ?? new ListaUsuariosSemDigital();
            return instance;
        }

        public override void Processar(EquipamentoInner inner)
        {
            const byte posicao = 0;

            // The wait-then-finish path is set before sending, so ValidarRetorno finds it in
            // place.
            inner.EstadoAtual = Espera.getInstance();
            inner.ProximoEstado = FinalizarProcesso.getInstance();
            inner.EstadoAnterior = this;

            // The packet is built first: building it may set the command (Bio250).
            byte[] pacote = inner.biometria.UsuariosSemDigital.PacoteUsuarios();
            this.ValidarRetorno(Maquina.getInstance().comunicacao.EnviarDados(inner.Numero, inner.biometria.UsuariosSemDigital.Comando, pacote, posicao), inner, this);
        }
    }
}
