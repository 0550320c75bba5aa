/*
 * Handles a reply queued in inner.BilhetesBio. The oldest entry supplies both the packet, which is
 * copied into inner.Pacote, and the status byte. validarRequisicao then picks a handler from
 * inner.TipoRequisicao, the request in progress. Most handlers raise an InterfaceBio event and
 * move the machine to ManterConexao. The template and user-list handlers instead store a size in
 * TamanhoPacoteReceber and move to a receiving state.
 */
using System;
using System.Text;
using Brimeno.ComunicacaoBio.Entidades;
using Brimeno.ComunicacaoBio.Enumeradores;
using Brimeno.ComunicacaoBio.Biometria;

namespace Brimeno.ComunicacaoBio.Comunicacao.Estados
{
    public class TratarRespostaBilhete : EstadoInner
    {
        private static TratarRespostaBilhete instance;

        public static TratarRespostaBilhete getInstance()
        {
            instance = instance ?? new TratarRespostaBilhete();

            return instance;
        }

        public override void Processar(EquipamentoInner inner)
        {
            try
            {                
                // Only the head entry is handled per call; with an empty queue nothing changes.
                if (inner.BilhetesBio.Count > 0)
                {
                    inner.Pacote = inner.BilhetesBio[0].Retorno;

                    validarRequisicao(inner);

                    // The entry is removed only after handling, because validarRequisicao reads
                    // its Resposta. An exception skips this removal and leaves the entry at the
                    // head.
                    inner.BilhetesBio.RemoveAt(0);
                }
            }
            catch (Exception ex)
            {
                // The catch itself does not change EstadoAtual.
                InterfaceBio.getInstance().RaiseErro(inner.Numero, 15, "Erro ao processar a resposta do bilhete ", ex.Message);
            }
        }


        private void validarRequisicao(EquipamentoInner inner)
        {
            byte resp = inner.BilhetesBio[0].Resposta;

            // posicao is fixed at 1 whatever the module type, unlike the direct reply path in
            // ReceberTemplateSensor, which uses 1 or 2.
            int posicao = 1;

            RequisicaoBiometrica requisicao = inner.TipoRequisicao;

            switch (requisicao)
            {
                case RequisicaoBiometrica.ModeloPlacaFim:
                    RequisicaoModeloPlacaFim(inner, posicao, resp);
                    break;

                case RequisicaoBiometrica.VersaoPlacaFim:
                    RequisicaoVersaoPlacaFim(inner, posicao);
                    break;

                case RequisicaoBiometrica.NumeroUsuariosCadastrados:
                    RequisicaoNumeroUsuariosCadastrados(inner, posicao);
                    break;

                case RequisicaoBiometrica.RegistrarUsuarioSensor:
                    resp = RequisicaoRegistrarUsuarioSensor(inner, resp);
                    break;

                case RequisicaoBiometrica.ListaUsuariosCadastradosASC:
                case RequisicaoBiometrica.ListaUsuariosCadastradosBCD:
                    RequisicaoListaUsuariosCadastrados(inner, resp, posicao);
                    break;

                case RequisicaoBiometrica.TemplateUsuarioCadastrado:
                    RequisicaoTemplateUsuarioCadastrado(inner, resp, posicao);
                    break;

                case RequisicaoBiometrica.ExcluirUsuario:
                    RequisicaoExcluirUsuario(inner, resp);
                    break;

                // Request types matched neither here nor in the cases above do nothing, apart from
                // the removal in Processar.
                default:
                    if (requisicao == RequisicaoBiometrica.ConfigurarIdentificacaoBio)
                    {
                        RequisicaoConfigurarIdentificacaoBio(inner, posicao);
                    }
                    else if (requisicao == RequisicaoBiometrica.IdentificarUsuario)
                    {
                        RequisicaoIdentificarUsuario(inner, resp, posicao);
                    }
                    else if (requisicao == RequisicaoBiometrica.UsuarioExiste)
                    {
                        RequisicaoUsuarioExiste(inner, resp);
                    }
                    else if (requisicao == RequisicaoBiometrica.ReceberTemplateBiometrico)
                    {
                        RequisicaoReceberTemplateBiometrico(inner, resp, posicao);
                    }
                    else if (requisicao == RequisicaoBiometrica.InserirUsuario)
                    {
                        RequisicaoInserirUsuario(inner, resp);
                    }
                    else if (requisicao == RequisicaoBiometrica.MatchTemplate)
                    {
                        RequisicaoMatchTemplate(inner, resp);
                    }
                    break;
            }
        }


        private void RequisicaoMatchTemplate(EquipamentoInner inner, byte resultado)
        {
            ManterMaquina(inner);

            InterfaceBio.getInstance().RaiseMachTemplate(inner.Numero, resultado);
        }

        private void RequisicaoInserirUsuario(EquipamentoInner inner, byte resultado)
        {
            ManterMaquina(inner);

            // The user reported comes from the pending request, not from the reply.
            InterfaceBio.getInstance().RaiseIncluirUsuario(inner.Numero, resultado, inner.requisicao.Usuario);
        }

        private void RequisicaoExcluirUsuario(EquipamentoInner inner, byte resultado)
        {
            ManterMaquina(inner);

            InterfaceBio.getInstance().RaiseExcluirUsuario(inner.Numero, resultado, inner.requisicao.Usuario);
        }

        private void RequisicaoTemplateUsuarioCadastrado(EquipamentoInner inner, byte resultado, int posicao)
        {
            if (resultado == 1)
            {
                byte[] tamanho = new byte[2];
                Array.Copy(inner.Pacote, posicao, tamanho, 0, 2);

                Array.Reverse(tamanho);

                // A status of 1 records the size; the record itself is read next, as when polled.
                inner.biometria.TamanhoPacoteReceber = BitConverter.ToInt16(tamanho, 0);
                // No ProximoEstado is set here, so whatever was queued earlier stays.
                inner.EstadoAtual = ReceberUsuarioBio.getInstance();
            }
            else
            {
                ManterMaquina(inner);
                // A failure reports an empty template array.
                InterfaceBio.getInstance().RaiseTemplateUsuario(inner.Numero, resultado, inner.requisicao.Usuario, new string[0]);
            }
        }

        private void RequisicaoListaUsuariosCadastrados(EquipamentoInner inner, byte resultado, int posicao)
        {
            if (resultado == 1)
            {
                // Byte 2 of the packet holds the number of the last list packet.
                inner.biometria.UltimoPacoteLista = inner.Pacote[posicao + 1];

                if (inner.biometria.PacoteSolicitado <= inner.biometria.UltimoPacoteLista)
                {
                    // Trace: with UltimoPacoteLista 3 and PacoteSolicitado 1 the check passes and
                    // the counter becomes 2. Bytes 3 and 4, say 0x00 0xC8, then give a size of 200
                    // to receive.
                    inner.biometria.PacoteSolicitado++;

                    byte[] tamanho = new byte[2];
                    Array.Copy(inner.Pacote, posicao + 2, tamanho, 0, 2);
                    // Big-endian, like the template size.
                    Array.Reverse(tamanho);
                    inner.biometria.TamanhoPacoteReceber = BitConverter.ToInt16(tamanho, 0);

                    inner.EstadoAtual = ReceberListaUsuario.getInstance();
                    // TratarListaUsuarios is queued as the following state; it decides whether to
                    // request the next packet.
                    inner.ProximoEstado = TratarListaUsuarios.getInstance();
                }
                else
                {
                    FinalizarListaUsuarios(inner);
                }
            }
            else
            {
                // A failure status ends the listing, just as running past the last packet does.
                FinalizarListaUsuarios(inner);
            }
        }

        private void RequisicaoReceberTemplateBiometrico(EquipamentoInner inner, byte resultado, int posicao)
        {
            if (resultado == 1)
            {
                byte[] tamanho = new byte[2];
                // This is the same big-endian size read as in ReceberTemplateSensor, taken from
                // index 1.
                Array.Copy(inner.Pacote, posicao, tamanho, 0, 2);

                Array.Reverse(tamanho);

                inner.biometria.TamanhoPacoteReceber = BitConverter.ToInt16(tamanho, 0);

                inner.EstadoAtual = ReceberTemplateSensorBio.getInstance();
                inner.ProximoEstado = TratarTemplateSensor.getInstance();
            }
            else
            {
                ManterMaquina(inner);
                InterfaceBio.getInstance().RaiseTemplateSensor(inner.Numero, resultado, inner.Pacote);
            }
        }

        private void RequisicaoUsuarioExiste(EquipamentoInner inner, byte resultado)
        {                        
            ManterMaquina(inner);

            InterfaceBio.getInstance().RaiseVerificacao(inner.Numero, resultado);
        }

        private void RequisicaoIdentificarUsuario(EquipamentoInner inner, byte resultado, int posicao)
        {
            // Exactly 16 ASCII bytes from index 1 form the id, and any NUL padding is kept. A
            // shorter packet throws and is reported by the catch in Processar.
            string user = Encoding.ASCII.GetString(inner.Pacote, posicao, 16);

            ManterMaquina(inner);
            InterfaceBio.getInstance().RaiseIdentificacao(inner.Numero, resultado, user);
        }

        private byte RequisicaoRegistrarUsuarioSensor(EquipamentoInner inner, byte resultado)
        {
            // The condition reduces to status 1, SolicitarTemplate not positive and a module other
            // than BiometriaCama. For example, status 1 with SolicitarTemplate 0 reports 0xff and
            // leaves EstadoAtual as it was. Status 1 with SolicitarTemplate 2, or status 3, moves
            // to ManterConexao and reports the status unchanged.
            if (((inner.requisicao.SolicitarTemplate <= 0 && !(inner.biometria is BiometriaCama)) || resultado != 1) && resultado == 1)
            {                
                resultado = 0xff;
            }
            else
            {
                ManterMaquina(inner);
            }

            // The packet is cleared before the event, so inner.Pacote holds no reply data once the
            // event is raised.
            inner.Pacote = null;
            InterfaceBio.getInstance().RaiseRegistrarTemplate(inner.Numero, resultado);

            return resultado;
        } 

        private void RequisicaoConfigurarIdentificacaoBio(EquipamentoInner inner, int posicao)
        {
            ManterMaquina(inner);
            // The configuration is a single byte at index 1.
            InterfaceBio.getInstance().RaiseConfiguracao(inner.Numero, inner.Pacote[posicao]);
        } 

        private void RequisicaoNumeroUsuariosCadastrados(EquipamentoInner inner, int posicao)
        {                
            byte[] num = new byte[2];

            Array.Copy(inner.Pacote, posicao, num, 0, 2);
            Array.Reverse(num);

            ManterMaquina(inner);
            // Count is sent big-endian, as in the polled reply, and read as a signed value.
            InterfaceBio.getInstance().RaiseQuantidadeUsuarios(inner.Numero, BitConverter.ToInt16(num, 0));
        }

        private void RequisicaoVersaoPlacaFim(EquipamentoInner inner, int posicao)
        {
            try
            {
                // The state moves to ManterConexao before FormarVersao, so it is already set if
                // that call throws and error 4 is raised.
                ManterMaquina(inner);
                string versao = inner.biometria.FormarVersao(inner, posicao);

                InterfaceBio.getInstance().RaiseVersaoModulo(inner.Numero, versao);
            }
            catch (Exception ex)
            {
                InterfaceBio.getInstance().RaiseErro(inner.Numero, 4, "Erro ao requisitar versão placa bio ", ex.Message);
            }
        }

        private void RequisicaoModeloPlacaFim(EquipamentoInner inner, int posicao, byte resultado)
        {
            try
            {
                // FormarModelo runs first here, so the catch also calls ManterMaquina before
                // raising error 2.
                string modelo = inner.biometria.FormarModelo(inner, posicao);

                ManterMaquina(inner);
                InterfaceBio.getInstance().RaiseModulo(inner.Numero, modelo, resultado);
            }
            catch (Exception ex)
            {
                ManterMaquina(inner);
                InterfaceBio.getInstance().RaiseErro(inner.Numero, 2, "Erro ao requisitar modelo placa fim ", ex.Message);
            }
        }

        private void ManterMaquina(EquipamentoInner inner)
        {                        
            // Only EstadoAtual changes; ProximoEstado keeps its value.
            inner.EstadoAtual = ManterConexao.getInstance();
        }
    }    
}
