/*
 * Builds and parses the byte packets for one biometric reader model, and chooses the state
 * transitions its exchanges need. Outgoing requests are fixed 18-byte frames with the request code
 * in byte 1 and parameters after it. Templates travel in a 472-byte frame for one template or an
 * 876-byte frame for two. MontarTemplateEnvio writes that layout and MontarDigitalRecebida reads
 * it back from Template. Several builders set ComandoResposta again before returning, so the
 * expected reply command is whatever the last builder wrote, and reply parsers read fields at
 * fixed offsets, mostly from position 2.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Brimeno.ComunicacaoBio.Comunicacao;
using Brimeno.ComunicacaoBio.Biometria.Requisicao;
using Brimeno.ComunicacaoBio.Comunicacao.Estados;
using Brimeno.ComunicacaoBio.Entidades;
using Brimeno.ComunicacaoBio.Biometria.Usuarios;

namespace Brimeno.ComunicacaoBio.Biometria
{
    public class BiometriaNitgen:Brimeno.ComunicacaoBio.Biometria.Biometria
    {

        /// <summary>
        /// PosicaoInicial 2 is the byte that ListaUsuariosAsc overwrites with the requested packet
        /// number. TamanhoPacoteReceber starts at 404 and is replaced by the size a list reply
        /// reports.
        /// </summary>
        public BiometriaNitgen()
        {
            this.Comando = Convert.ToByte(0x8C);
            this.ComandoResposta = Convert.ToByte(0xF0);

            this.ListaUsuarios = new List<string>();
            this.TamanhoPacoteReceber = 404;
            this.PosicaoInicial = 2;

            this.TempoRespostaRequisicaoBio = 56;

            this.AguardandoModeloBio = false;
            // Users without a fingerprint are packed by BioVariavel, and ListaUsuariosSemDigital
            // sends what its PacoteUsuarios builds.
            this.UsuariosSemDigital = new BioVariavel();
        }

        public override void MontarDigitalRecebida(AbstractRequisicao requisicao)
        {
            byte[] Aux = this.Template;

            // Leading zeros of the user number are dropped, so a helper result made only of zeros
            // becomes an empty string.
            requisicao.Usuario = this.MontarUsuarioDigitalNaoEmulada(Aux).TrimStart('0');
            // Template1 is the 404 bytes at offset 68, the same place MontarTemplateEnvio writes
            // it.
            requisicao.Template1 = this.DecimalToHex(Aux, 68, 404);
            // A buffer longer than 472 bytes, such as the 876-byte two-template frame, has a
            // second template at 472. Otherwise Template2 repeats Template1, so callers always get
            // two templates.
            if (Aux.Length > 472)
            {
                requisicao.Template2 = this.DecimalToHex(Aux, 472, 404);
            }
            else
            {
                requisicao.Template2 = requisicao.Template1;
            }
        }

        public override byte[] MontarRequisicao(byte requisicao)
        {
            // Each builder sets the expected reply command again, so it is right no matter which
            // builder ran before.
            this.ComandoResposta = Convert.ToByte(0xF0);

            // The frame is always 18 bytes, matching TamanhoRequisicao. Byte 1 carries the request
            // code and bytes 2-17 stay zero for callers to fill.
            byte[] arrPacote = new byte[18];
            arrPacote[0] = 0x00;
            arrPacote[1] = requisicao;

            return arrPacote;
        }

        public override int TamanhoRequisicao()
        {
            return 18;
        }

        public override byte[] MontarTemplateEnvio(AbstractRequisicao requisicao)
        {
            this.ComandoResposta = Convert.ToByte(0xF0);

            // With TemplateString set, the templates arrive as text and Utils.FormarTemplate turns
            // them into bytes; otherwise the byte arrays are used as given.
            byte[] Template1 = requisicao.TemplateString == true ? Utils.FormarTemplate(requisicao.Template1) : requisicao.bTemplate1;
            byte[] Template2 = requisicao.TemplateString == true ? Utils.FormarTemplate(requisicao.Template2) : requisicao.bTemplate2;

            byte[] arrCabecalho = new byte[] { 0xC3, 0x00, 0x00, 0x00 }, arrUsuario = new byte[11], arrData = new byte[472], arrTamanhoTemplate, arrDataHoraBytes;

            arrTamanhoTemplate = BitConverter.GetBytes(Convert.ToInt16(Template1.Length));

            // One template needs 472 bytes (68 header bytes plus 404). A second template adds 404
            // more, giving 876.
            arrData = (Template2 == null || Template2.Length == 0) ? new byte[472] : new byte[876];

            Array.Copy(arrCabecalho, 0, arrData, 0, 4);
            arrData[4] = 0x00;
            // The user number is left-padded to 16 digits before conversion, so "123" becomes
            // "0000000000000123". A null Usuario throws here.
            arrUsuario = ConverterNumeroCartaoParaBCDMaisUm(requisicao.Usuario.PadLeft(16, '0'), 8);
            Array.Copy(arrUsuario, 0, arrData, 5, arrUsuario.Length);
            // Bytes not written here, such as 34-39 and 52-67, stay zero.
            arrData[32] = 0xFC;
            arrData[33] = 0x09;
            arrDataHoraBytes = DataHoraBytes();
            // Date and time fill bytes 40-47, and the two template sizes fill 48-49 and 50-51.
            Array.Copy(arrDataHoraBytes, 0, arrData, 40, 8);
            Array.Copy(DefinirTamanhoTemplate(Template1), 0, arrData, 48, 2);
            Array.Copy(DefinirTamanhoTemplate(Template2), 0, arrData, 50, 2);
            // Template1 must hold at least 404 bytes or Array.Copy throws ArgumentException; any
            // bytes past 404 are ignored.
            Array.Copy(Template1, 0, arrData, 68, 404);

            // Only a non-empty Template2 is copied, which is exactly the case where the frame was
            // sized 876.
            if (Template2 != null && Template2.Length > 0)
            {
                Array.Copy(Template2, 0, arrData, 472, 404);
            }

            return arrData;
        }


        /// <summary>
        /// Both modes wait first. Offline the next step asks for the response; online it goes to
        /// ticket handling.
        /// </summary>
        public override void DefinirEstadoInner(EquipamentoInner inner)
        {
            if (!Maquina.getInstance().ModoOnline)
            {
                inner.EstadoAtual = Espera.getInstance();
                inner.ProximoEstado = SolicitarResposta.getInstance();
            }
            else // Comunicação em modo online
            {
                inner.EstadoAtual = Espera.getInstance();
                inner.ProximoEstado = TratarRespostaBilhete.getInstance();
            }
        }

        /// <summary>
        /// Gives the same next state DefinirEstadoInner would pick, without changing inner.
        /// </summary>
        private EstadoInner DefinirEstadoRequisicao(EquipamentoInner inner)
        {
            if (!Maquina.getInstance().ModoOnline)
            {
                return SolicitarResposta.getInstance();
            }
            else // Comunicação em modo online
            {
                return TratarRespostaBilhete.getInstance();
            }
        }

        public override string FormarModelo(EquipamentoInner inner, int posicao)
        {
            return FormatarAscii(inner.Pacote, posicao);
        }

        public override string FormarVersao(EquipamentoInner inner, int posicao)
        {
            return FormatarAscii(inner.Pacote, posicao);
        }

        public override string FormarCartao(EquipamentoInner inner, int posicao)
        {
            byte[] Cartao = new byte[8];

            // The card number is the 8 bytes starting at posicao, converted by BCDToDecSub.
            Array.Copy(inner.Pacote, posicao, Cartao, 0, 8);

            return BCDToDecSub(Cartao, -1);
        }

        public override int DefinirTempoRequisicao()
        {
            return 7;
        }


        public override bool FinalizaCadastro(byte resultado, AbstractRequisicao requisicao)
        {
            // Enrollment ends on any result other than 0x01, or on 0x01 at the last step: step 1
            // when one template is enrolled, step 4 when two are. For example,
            // QtdTemplatesCadastro 2, SolicitarTemplate 2 and resultado 0x01 give false, so
            // enrollment continues. A resultado of 0x00 at any step gives true.
            if (((requisicao.QtdTemplatesCadastro == 1 && requisicao.SolicitarTemplate == 1) ||
                (requisicao.QtdTemplatesCadastro == 2 && requisicao.SolicitarTemplate == 4)) && resultado == 0x01 || (resultado != 0x01))
            {
                return true;
            }

            return false;
        }

        public override void EnvioMensagemCadastro(EquipamentoInner inner)
        {
            // The prompt depends on the current step. The device then moves to EnviarBip, with
            // SolicitarResposta queued to read the next reply.
            inner.MensagemPadrao = DefinirMensagemRequisicao(inner.requisicao.SolicitarTemplate);
            inner.EstadoAtual = EnviarBip.getInstance();
            inner.EstadoSubsequente = SolicitarResposta.getInstance();
        }


        public override void MontarUsuario(ref byte[] pacote, int posicao, string cartao)
        {
            MontarUsuarioFPID(ref pacote, posicao, cartao);
        }

        public override byte ComandoRequisicao()
        {
            // Same code the constructor stores in Comando.
            return 0x8c;
        }

        public override byte ComandoReceberUsuarioBio()
        {
            return Convert.ToByte(0xE7);
        }

        public override byte[] MontarRequisicaoListaUsuariosBio()
        {
            this.ComandoResposta = Convert.ToByte(0xF0);
            byte[] arrPacote = new byte[18];
            arrPacote[0] = 0x00;
            // Byte 1 holds the list request code. ListaUsuariosAsc.GerarRequisicao writes the
            // requested packet number into byte 2 (PosicaoInicial).
            arrPacote[1] = 0x0B;
            return arrPacote;
        }




        public override void DefinirEstadoAjustesBio(EquipamentoInner innerAtual)
        {
            // Queues a new AjustesBio request for EnviarRequisicao and then waits.
            innerAtual.EstadoProcesso = EnviarRequisicao.getInstance();
            innerAtual.requisicao = new AjustesBio();
            innerAtual.ProximoEstado = Espera.getInstance();
        }

        public override int DefinirTempoRespostaRequisicao(byte Key)
        {
            // The table is rebuilt on every call. Key 0 is treated as 0x83 and so gives 60; key 20
            // gives 80, key 21 gives 17, and any other key, such as 5, gives the default 20.
            Dictionary<byte, int> TempoResposta = new Dictionary<byte, int>();
            TempoResposta.Add(20, 80);
            TempoResposta.Add(21, 17);
            TempoResposta.Add(0x83, 60);

            Key = Key == 0 ? Convert.ToByte(0x83) : Key;

            if (!TempoResposta.ContainsKey(Key))
                return 20;

            return TempoResposta[Key];
        }

        public override string FormarModelo(byte[] pacote)
        {
            // The overloads without a position read from fixed offset 2.
            return FormatarAscii(pacote, 2);
        }

        public override string FormarVersao(byte[] pacote)
        {
            return FormatarAscii(pacote, 2);
        }

       public override string FormarCartao(byte[] pacote)
        {
            byte[] Cartao = new byte[8];
            // The card is the 8 bytes at offset 2.
            Array.Copy(pacote, 2, Cartao, 0, 8);
            return BCDToDecSub(Cartao, -1);
        }

       public override short NumeroUsuarioCadastrados(byte[] pacote)
       {
            byte[] arrQuantidade = new byte[2];
            // The count is two big-endian bytes at offset 2. Reversing them suits BitConverter on
            // little-endian machines, so 0x01 0x2C gives 300. The result is signed, so counts
            // above 32767 come out negative.
            Array.Copy(pacote, 2, arrQuantidade, 0, 2);
            Array.Reverse(arrQuantidade);
            return System.BitConverter.ToInt16(arrQuantidade, 0);
       }

        public override byte[] MontarAjustesBio()
       {

            Comando = 0x8C;

            // Bytes 2-14 take Ajustes[0] through Ajustes[12], so Ajustes needs at least 13
            // entries. A value outside its allowed range is replaced by a default instead of being
            // rejected. For example, Ajustes[1] = 0x70 (112) is above 0x64 and is sent as 0x28,
            // and Ajustes[0] = 0x03 is not 1, 2, 4 or 8, so it becomes 0x02. Bytes 15-17 stay
            // zero.
            byte[] arrPacote = new byte[18];
            arrPacote[0] = 0x00;
            arrPacote[1] = 0x3D; // Offset para ajustes de sensibilidade do Biometrico
            arrPacote[2] = Ajustes[0] == 0x01 || Ajustes[0] == 0x02 || Ajustes[0] == 0x04 || Ajustes[0] == 0x08 ? Ajustes[0] : Convert.ToByte(0x02); // Nivel de Segurança 
            arrPacote[3] = Ajustes[1] >= 0x00 && Ajustes[1] <= 0x64 ? Ajustes[1] : Convert.ToByte(0x28); // Threshold
            arrPacote[4] = Ajustes[2] >= 0x00 && Ajustes[2] <= 0x64 ? Ajustes[2] : Convert.ToByte(0x14); // Sensibilidade de Reconhecimento de face
            arrPacote[5] = Ajustes[3] >= 0x06 && Ajustes[3] <= 0x09 ? Ajustes[3] : Convert.ToByte(0x08);  // Níveis de Zoom de Reconhecimento de Face
            arrPacote[6] = Ajustes[4] >= 0x01 && Ajustes[4] <= 0x09 ? Ajustes[4] : Convert.ToByte(0x05);  // Níveis de Gain de Reconhecimento
            arrPacote[7] = Ajustes[5] >= 0x1E && Ajustes[5] <= 0x64 ? Ajustes[5] : Convert.ToByte(0x28);  // Área de Integração
            arrPacote[8] = Ajustes[6] >= 0x0A && Ajustes[6] <= 0x64 ? Ajustes[6] : Convert.ToByte(0x1E);  // Área Válida
            arrPacote[9] = Ajustes[7] <= 0x01 ? Ajustes[7] : Convert.ToByte(0x00); // Sensibilidade Super Imposing
            arrPacote[10] = Ajustes[8] <= 0x01 ? Ajustes[8] : Convert.ToByte(0x00); // Sensibilidade Super Estrutura 
            arrPacote[11] = Ajustes[9] >= 0x01 && Ajustes[9] <= 0x0A ? Ajustes[9] : Convert.ToByte(0x05);  // Tentativas de Comparação
            arrPacote[12] = Ajustes[10] >= 0x0A && Ajustes[10] <= 0x46 ? Ajustes[10] : Convert.ToByte(0x32);  // Bright Ness
            arrPacote[13] = Ajustes[11] >= 0x0A && Ajustes[11] <= 0xFF ? Ajustes[11] : Convert.ToByte(0x46);  //  Face Threshold
            arrPacote[14] = Ajustes[12] >= 0x00 && Ajustes[12] <= 0x04 ? Ajustes[12] : Convert.ToByte(0x01);  // NITMODE // 0X04 

            return arrPacote;
        }
    }
}
