/*
 * State that turns a received template packet into strings: biometria parses the packet into the
 * request's user and templates. The result is raised as RaiseTemplateUsuario with status 1, and
 * the device returns to ManterConexao.
 */
using System.Collections.Generic;
using Brimeno.ComunicacaoBio.Biometria.Requisicao;
using Brimeno.ComunicacaoBio.Entidades;

namespace Brimeno.ComunicacaoBio.Comunicacao.Estados
{
    public class TratarTemplateUsuario : EstadoInner
    {
        private static TratarTemplateUsuario instance;

        public static TratarTemplateUsuario getInstance()
        {
            instance = instance ?? new TratarTemplateUsuario();
            return instance;
        }

        public override void Processar(EquipamentoInner inner)
        {
            // A null or empty packet does nothing and leaves the device in its current state.
            if (inner.Pacote != null && inner.Pacote.Length > 0)
            {
                inner.biometria.Template = inner.Pacote;

                inner.biometria.MontarDigitalRecebida(inner.requisicao);

                List<string> templates = new List<string>();

                templates.Add(inner.requisicao.Template1);
                // Only the empty string is left out; a null Template2 is still added to the list.
                if (inner.requisicao.Template2 != "")
                {
                    templates.Add(inner.requisicao.Template2);
                }
                inner.EstadoAtual = ManterConexao.getInstance();
                InterfaceBio.getInstance().RaiseTemplateUsuario(inner.Numero, 1, inner.requisicao.Usuario, templates.ToArray());
            }
        }
    }
}
