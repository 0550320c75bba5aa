/*
 * Holds error codes from 1 to 16 and the Portuguese messages raised with them; TratarFirmware, for
 * one, raises ErroTratarFirmware with MsgErroTratarFirmware. Codes and messages are paired by name
 * only, and ErroTratarRespostaRequisicaoPF and ErroNaoConectou have no message constant. The class
 * has no access modifier, so it is internal to its assembly.
 */
#region


#endregion

namespace Brimeno.Inner.ComunicacaoBio.Entidades
{
    class ErrosComunicacaoBio
    {
        /// <summary>
        /// Codes run consecutively from 1, so the next free value is 17.
        /// </summary>
        public const int ErroSolicitarNovamenteReq = 1;
        public const int ErroRequisicaoModeloPF = 2;
        public const int ErroRequisicaoModeloPFAntiga = 3;
        public const int ErroRequisicaoVersaoPF = 4;
        public const int ErroEventoTimeout = 5;
        public const int ErroEventoNack = 6;
        public const int ErroTratarEspera = 7;
        public const int ErroValidarRetorno = 8;
        public const int ErroIncluirUsuario = 9;
        public const int ErroTratarFirmware = 10;
        public const int ErroTratarListaUsuariosSD = 11;
        public const int ErroTratarRespostaVersaoPF = 12;
        public const int ErroTratarRespostaRequisicaoPF = 13;
        public const int ErroTratarRespostaModeloPF = 14;
        public const int ErroProcessarRespostaBilhete = 15;
        public const int ErroNaoConectou = 16;

        /// <summary>
        /// Several messages end in a space, and MsgErroTratarEspera stops after its last word, so
        /// text appended to them stays separated from the message.
        /// </summary>
        public const string MsgErroSolicitarNovamenteReq = "Não recebeu a resposta da requisição.";
        public const string MsgErroRequisicaoModeloPF = "Erro ao requisitar modelo placa fim ";
        public const string MsgErroRequisicaoModeloPFAntiga = "Erro ao requisitar modelo placa fim antiga ";
        public const string MsgErroRequisicaoVersaoPF = "Erro ao requisitar versão placa bio ";
        public const string MsgErroEventoTimeout = "Recebeu timeout do Inner";
        public const string MsgErroEventoNack = "O inner em comunicação recebeu um comando no formato errado";
        public const string MsgErroTratarEspera = "O inner não respondeu em ";
        public const string MsgErroValidarRetorno = "O inner não respondeu em 15 tentativas";
        public const string MsgErroIncluirUsuario = "Erro ao incluir usuário ";
        public const string MsgErroTratarFirmware = "O firmare do equipamento não é biométrico";
        public const string MsgErroTratarListaUsuariosSD = "Erro ao tratar lista de usuário sem digital ";
        public const string MsgErroTratarRespostaVersaoPF = "Erro ao tratar resposta requisição versão placa fim ";
        public const string MsgErroTratarRespostaModeloPF = "Erro ao tratar resposta requisição modelo placa fim ";
        public const string MsgErroProcessarRespostaBilhete = "Erro ao processar a resposta do bilhete ";
    }
}
