/*
 * COM-facing facade that builds request frames and decodes replies for each biometric model. The
 * constructor creates one Biometria per TypeComunicacaoBio. Every method looks that instance up,
 * so an unregistered type throws KeyNotFoundException, and values stored on it, such as
 * PacoteSolicitado, Ajustes or Template, persist between calls. Builders set the command byte
 * through ref comando and return the frame, mostly through a request object's GerarRequisicao.
 * Decoders read the status byte at index 0 for BiometriaNitgenAntiga and index 1 otherwise, with
 * the data starting right after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using Brimeno.ComunicacaoBio.Biometria.Requisicao;
using Brimeno.ComunicacaoBio.Biometria;
using Brimeno.ComunicacaoBio.Enumeradores;

namespace Brimeno.ComunicacaoBio.Comunicacao 
{   
    /// <summary>
    /// Exposed to COM with no generated class interface, so callers reach it only through
    /// IBiometriaBrimeno.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class InterfaceBioBrimeno :Interface.IBiometriaBrimeno
    {
        /// <summary>
        /// Holds one shared Biometria per model, and entries are added only in the constructor.
        /// </summary>
        IDictionary<TypeComunicacaoBio, Biometria.Biometria> tiposBio = new Dictionary<TypeComunicacaoBio, Biometria.Biometria>();       
        
        /// <summary>
        /// ModeloCama and ModeloCamaDireto get separate BiometriaCama instances, so state set
        /// through one mode does not reach the other. The three BiometriaNitgenAntiga modes differ
        /// only in their constructor flags.
        /// </summary>
        public InterfaceBioBrimeno()
        {
            tiposBio.Add(TypeComunicacaoBio.ModeloSagem, new BiometriaSagem());
            tiposBio.Add(TypeComunicacaoBio.ModeloCama, new BiometriaCama());
            // The direct Cama mode is served by BiometriaCama, as in FormadorMensagens' direct test.
            tiposBio.Add(TypeComunicacaoBio.ModeloCamaDireto, new BiometriaCama());
            tiposBio.Add(TypeComunicacaoBio.ModeloNitgen, new BiometriaNitgen());
            tiposBio.Add(TypeComunicacaoBio.ModeloEmulado,new BiometriaNitgenAntiga(false, true));
            tiposBio.Add(TypeComunicacaoBio.ModeloEmuladoLight,new BiometriaNitgenAntiga(true,true));
            tiposBio.Add(TypeComunicacaoBio.ModeloNaoEmulado,new BiometriaNitgenAntiga(false, false));
        }
        
        
        /// <summary>
        /// The ref template arrays are passed on unchanged to MontarArrayInclusao.
        /// </summary>
        public byte[] MontarInclusao(TypeComunicacaoBio tipo, string usuario, ref byte[] templateA, ref byte[] templateB, [In, Out] ref byte comando)
        {
            return MontarArrayInclusao(tipo, usuario, templateA, templateB, ref comando);
        }

        /// <summary>
        /// The requisicao byte goes straight to Biometria.MontarRequisicao as the request type, and
        /// comando is the model's general request command.
        /// </summary>
        public byte[] MontarRequisicao(TypeComunicacaoBio tipo, byte requisicao, ref byte comando)
        {
            Biometria.Biometria bio = tiposBio[tipo];
            comando = bio.ComandoRequisicao();
            return bio.MontarRequisicao(requisicao);
        }

        public byte[] MontarSolicitarListaUsuarios(TypeComunicacaoBio tipo, int pacote, ref byte comando)
        {
            Biometria.Biometria bio = tiposBio[tipo];
            ListaUsuariosCadastrados lista = new ListaUsuariosCadastrados();
            // Convert.ToByte throws OverflowException for page numbers outside 0-255. The value
            // stays on the shared instance, where GerarRequisicao reads it.
            bio.PacoteSolicitado = Convert.ToByte(pacote);
            comando = bio.ComandoRequisicao();
            
            return lista.GerarRequisicao(bio);
        }

        public byte[] MontarSolicitarTemplate(TypeComunicacaoBio tipo, string usuario, ref byte comando)
        {
            Biometria.Biometria bio = tiposBio[tipo];
            SolicitarTemplate solicitar = new SolicitarTemplate();
            comando = bio.ComandoRequisicao();
            // Leading zeros are stripped, so "000042" is sent as "42". A null usuario throws
            // before any frame is built.
            solicitar.Usuario = usuario.TrimStart(new char[] { '0' });
            return solicitar.GerarRequisicao(bio);          
        }

        /// <summary>
        /// Deletion sends the zero-stripped user through ExcluirTemplate.
        /// </summary>
        public byte[] MontarExclusaoUsuario(TypeComunicacaoBio tipo, string usuario, ref byte comando)
        {
            Biometria.Biometria bio = tiposBio[tipo];
            ExcluirTemplate excluir = new ExcluirTemplate();
            comando = bio.ComandoRequisicao();
            excluir.Usuario = usuario.TrimStart(new char[] { '0' });
            return excluir.GerarRequisicao(bio);           
        }      

        /// <summary>
        /// The caller's solicitacao byte becomes the request's SolicitarTemplate field.
        /// </summary>
        public byte[] MontarGravarUsuarioPeloLeitor(TypeComunicacaoBio tipo, byte solicitacao, [In, Out] ref byte comando)
        {
            Biometria.Biometria bio = tiposBio[tipo];
            CadastrarUsuarioLeitor cadastrar = new CadastrarUsuarioLeitor();
            cadastrar.SolicitarTemplate = solicitacao;
            // The interface takes no user, so the request carries an empty one (card 0).
            cadastrar.Usuario = "";
            comando = bio.ComandoRequisicao();          
            return cadastrar.GerarRequisicao(bio);
        }

        /// <summary>
        /// Verification uses the zero-stripped user, as the other per-user builders do.
        /// </summary>
        public byte[] MontarVerificarUsuario(TypeComunicacaoBio tipo, string usuario, [In, Out] ref byte comando)
        {
            Biometria.Biometria bio = tiposBio[tipo];
            VerificarUsuarioBio verificar = new VerificarUsuarioBio();           
            verificar.Usuario = usuario.TrimStart(new char[] { '0' });
            comando = bio.ComandoRequisicao();
            return verificar.GerarRequisicao(bio);
        }

        /// <summary>
        /// Requests the sensor's template, and the request object needs nothing beyond the model.
        /// </summary>
        public byte[] ReceberTemplateSensor(TypeComunicacaoBio tipo, [In, Out] ref byte comando)
        {
            Biometria.Biometria bio = tiposBio[tipo];
            ReceberTemplateSensor recebe = new ReceberTemplateSensor();
            comando = bio.ComandoRequisicao();
            return recebe.GerarRequisicao(bio);
        }

        /// <summary>
        /// Both bytes are copied onto the request object before the frame is built.
        /// </summary>
        public byte[] ConfigurarIdentificacaoVerificacao(TypeComunicacaoBio tipo,byte identificacao, byte verificacao, [In, Out] ref byte comando)
        {
            Biometria.Biometria bio = tiposBio[tipo];
            ConfigurarIdentificacaoVerificacao config = new ConfigurarIdentificacaoVerificacao();
            config.Identificacao = identificacao;
            config.Verificacao = verificacao;
            comando = bio.ComandoRequisicao();
            return config.GerarRequisicao(bio);
        }

        public byte[] MontarAjustesBiometricos(TypeComunicacaoBio tipo, ref byte[] pacote, [In, Out] ref byte comando)
        {
            Biometria.Biometria bio = tiposBio[tipo];
            // The settings are stored on the shared instance before framing. The command comes
            // from bio.Comando, not from the ComandoRequisicao the other builders use.
            bio.Ajustes = pacote;
            byte[] retorno = bio.MontarAjustesBio();
            comando = bio.Comando;
            return retorno;
        }

        public void MontarSolicitacaoResposta(TypeComunicacaoBio tipo, ref byte comando, ref short tamanho)
        {
            Biometria.Biometria bio = tiposBio[tipo];
            comando = bio.ComandoResposta;
            // Convert.ToInt16 throws OverflowException if TamanhoRequisicao exceeds 32767.
            tamanho = Convert.ToInt16(bio.TamanhoRequisicao());
        }

        /// <summary>
        /// Decoding the model, the version and the user count is left entirely to the model's
        /// Biometria.
        /// </summary>
        public string TratarRespostaModeloPlaca(TypeComunicacaoBio tipo, ref byte[] pacote)
        {
            Biometria.Biometria bio = tiposBio[tipo];
            return bio.FormarModelo(pacote);
        }

        public string TratarRespostaVersaoPlacaFim(TypeComunicacaoBio tipo, ref byte[] pacote)
        {
            Biometria.Biometria bio = tiposBio[tipo];
            return bio.FormarVersao(pacote);
        }

        public short TrataNumeroUsuarios(TypeComunicacaoBio tipo, ref byte[] pacote)
        {
            Biometria.Biometria bio = tiposBio[tipo];
            return bio.NumeroUsuarioCadastrados(pacote);
        }

        /// <summary>
        /// The outputs are written only when the status is 1, and other statuses leave the caller's
        /// values as passed in. Example for BiometriaNitgenAntiga: {1, 2, 5, 0x01, 0x00} gives page
        /// 2, count 5 and size 256, since the size bytes are read high byte first.
        /// </summary>
        public byte TratarRespostaListaUsuarios(TypeComunicacaoBio tipo, ref byte[] pacote, [In, Out] ref byte numeroPacote, [In, Out] ref byte qtdPacotes, [In, Out] ref short tamanhoPacote)
        {
            Biometria.Biometria bio = tiposBio[tipo];
            byte resultado = pacote[bio is BiometriaNitgenAntiga ? 0 : 1];
            int posicao = bio is BiometriaNitgenAntiga ? 1 : 2;
            byte[] auxiliar = new byte[2];
            
            
            if (resultado == 1)
            {
                numeroPacote = pacote[posicao];
                qtdPacotes = pacote[posicao + 1];
                System.Array.Copy(pacote, posicao + 2, auxiliar, 0, 2);
                System.Array.Reverse(auxiliar);
                tamanhoPacote = BitConverter.ToInt16(auxiliar, 0);
            }

            return resultado;
        }

        public byte TratarRespostaTemplate(TypeComunicacaoBio tipo, ref byte[] pacote, [In, Out] ref short tamanhoTemplate)
        {
            Biometria.Biometria bio = tiposBio[tipo];
            byte resultado = pacote[bio is BiometriaNitgenAntiga ? 0 : 1];
            int posicao = bio is BiometriaNitgenAntiga ? 1 : 2;
          
            // Emulated BiometriaNitgenAntiga always gets a fixed size of 844, whatever the status.
            // Other models read the size from the two bytes after the status, and only when the
            // status is 1.
            if ((bio is BiometriaNitgenAntiga) && (bio.Emulado))
            {
                tamanhoTemplate = Convert.ToInt16(844);
            }
            else
            {
                if (resultado == 1)
                {
                    byte[] auxiliar = new byte[2];
                    Array.Copy(pacote, posicao, auxiliar, 0, 2);
                    Array.Reverse(auxiliar);
                    tamanhoTemplate = BitConverter.ToInt16(auxiliar, 0);
                }
            }
            return resultado;
        }

        public void TratarTemplatesRecebidos(TypeComunicacaoBio tipo, ref byte[] pacote, ref string usuario, ref byte[] template1, ref byte[] template2)
        {
            Biometria.Biometria bio = tiposBio[tipo];
            SolicitarTemplate solicitar = new SolicitarTemplate();
            // The packet is put on the shared instance's Template, and MontarDigitalRecebida fills
            // the request object's user and two templates from it. Utils.FormarTemplate then
            // converts each template for the caller.
            bio.Template = pacote;
            bio.MontarDigitalRecebida(solicitar);
            usuario = solicitar.Usuario;          
            template1 = Utils.FormarTemplate(solicitar.Template1);
            template2 = Utils.FormarTemplate(solicitar.Template2);
        }

        /// <summary>
        /// Returns just the status byte, and nothing after it is read.
        /// </summary>
        public byte TratarRespostaExlusao(TypeComunicacaoBio tipo, ref byte[] pacote)
        {
           Biometria.Biometria bio = tiposBio[tipo];
            byte resultado = pacote[bio is BiometriaNitgenAntiga ? 0 : 1];
            int posicao = bio is BiometriaNitgenAntiga ? 1 : 2;
            return resultado;
        }

        /// <summary>
        /// Returns the status byte at index 0 or 1. For status 1, the two bytes at data offset 2
        /// are decoded as a count, high byte first.
        /// </summary>
        public byte TratarRespostaInclusaoLeitor(TypeComunicacaoBio tipo, ref byte[] pacote, short numeroUsuarios)
        {
            Biometria.Biometria bio = tiposBio[tipo];
            byte resultado = pacote[bio is BiometriaNitgenAntiga ? 0 : 1];
            int posicao = bio is BiometriaNitgenAntiga ? 1 : 2;
            if (resultado == 1)
            {
                byte[] auxiliar = new byte[2];
                Array.Copy(pacote, posicao + 2, auxiliar, 0, 2);
                Array.Reverse(auxiliar);
                numeroUsuarios = BitConverter.ToInt16(auxiliar, 0);
            }
            return resultado;
        }

        /// <summary>
        /// Returns just the status byte of the finger-on-sensor reply.
        /// </summary>
        public byte TratarRespostaDedoSensor(TypeComunicacaoBio tipo, ref byte[] pacote)
        {
            Biometria.Biometria bio = tiposBio[tipo];
            byte resultado = pacote[bio is BiometriaNitgenAntiga ? 0 : 1];
            int posicao = bio is BiometriaNitgenAntiga ? 1 : 2;
            return resultado;
        }

        /// <summary>
        /// Returns just the status byte of the verification reply.
        /// </summary>
        public byte TratarRespostaVerificacao(TypeComunicacaoBio tipo, ref byte[] pacote)
        {
            Biometria.Biometria bio = tiposBio[tipo];
            byte resultado = pacote[bio is BiometriaNitgenAntiga ? 0 : 1];
            int posicao = bio is BiometriaNitgenAntiga ? 1 : 2;
            return resultado;
        }

        /// <summary>
        /// FormarCartao decodes the card from the whole packet before the status byte is returned.
        /// </summary>
        public byte TratarRespostaIdentificacao(TypeComunicacaoBio tipo, ref byte[] pacote, [In, Out] ref string usuario)
        {
            Biometria.Biometria bio = tiposBio[tipo];
            usuario = bio.FormarCartao(pacote);
            return pacote[bio is BiometriaNitgenAntiga ? 0 : 1];
        }

        /// <summary>
        /// For status 1 the size is the two bytes right after the status, high byte first: {0x01,
        /// 0x02, 0x00} on BiometriaNitgenAntiga gives 512.
        /// </summary>
        public byte TratarTamanhoTemplateSensor(TypeComunicacaoBio tipo, ref byte[] pacote, [In, Out] ref short tamanho)
        {
            Biometria.Biometria bio = tiposBio[tipo];
            byte resultado = pacote[bio is BiometriaNitgenAntiga ? 0 : 1];
            int posicao = bio is BiometriaNitgenAntiga ? 1 : 2;

            if (resultado == 1)
            {
                byte[] auxiliar = new byte[2];
                Array.Copy(pacote, posicao, auxiliar, 0, 2);
                Array.Reverse(auxiliar);
                tamanho = BitConverter.ToInt16(auxiliar, 0);
            }

            return resultado;
        }

        public byte TratarRespConfigIdentificacaoVerificacao(TypeComunicacaoBio tipo, ref byte[] pacote)
        {
            Biometria.Biometria bio = tiposBio[tipo];
            // The result InterfaceBio reports is the first data byte after the status.
            byte resultado = pacote[bio is BiometriaNitgenAntiga ? 1 : 2];
            return resultado;
        }

        public byte TratarRespostaRequisicao(TypeComunicacaoBio tipo, ref byte[] pacote)
        {
            Biometria.Biometria bio = tiposBio[tipo];
            byte resultado = pacote[bio is BiometriaNitgenAntiga ? 0 : 1];
            return resultado;
        }

        /// <summary>
        /// Inclusion with a single template: the second template goes to the shared builder as
        /// null.
        /// </summary>
        public byte[] MontarInclusao1Template(TypeComunicacaoBio tipo, string usuario, ref byte[] templateA, ref byte comando)
        {
            return MontarArrayInclusao(tipo, usuario, templateA, null, ref comando);
        }


        /// <summary>
        /// Builds the inclusion frame on the model's instance. Comando is 121 for emulated models
        /// and 131 otherwise, and the user is zero-stripped as in the other builders.
        /// </summary>
        private byte[] MontarArrayInclusao(TypeComunicacaoBio tipo, string usuario, byte[] templateA, byte[] templateB, ref byte comando)
        {
            Biometria.Biometria bio = tiposBio[tipo];
            IncluirUsuario incluir = new IncluirUsuario();
            incluir.bTemplate1 = templateA;
            incluir.bTemplate2 = templateB;

            incluir.Usuario = usuario.TrimStart(new char[] { '0' });
            comando = Convert.ToByte(bio.Emulado ? 121 : 131);            
            return bio.MontarTemplateEnvio(incluir);
        }


    }
}
