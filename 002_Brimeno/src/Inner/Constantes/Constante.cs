namespace Brimeno.Inner.Constantes
{
    public class Constante
    {
        /// <summary>
        /// Static and not const, so any code can reassign it at run time; used as the "no terminal"
        /// marker.
        /// </summary>
        public static int INNER_INVALIDO = -1;

		public const int POSICAO_COMANDO_INNER = 3;
		/// <summary>
		/// Ticket data starts at offset 5, two bytes after the command byte at offset 3.
		/// </summary>
		public const int POSICAO_INICIAL_BILHETE = 5;
		public const int POSICAO_FINAL_BILHETE_OFF_PADRAO_BRIMENO = 24;
		public const int POSICAO_FINAL_BILHETE_OFF_PADRAO_LIVRE = 24;
		public const int BILHETE_OFFLINE_PADRAO_LIVRE = 1;
		public const int BILHETE_OFFLINE_PADRAO_BRIMENO = 0;
		public const int BILHETE_ONLINE_PADRAO_BRIMENO = 10;
		public const int BILHETE_ONLINE_PADRAO_LIVRE = 11; 
		public const int BILHETE_OFFLINE_TAMANHO_TOTAL = 16;
		public const int BILHETE_ONLINE_TAMANHO_TOTAL = 24;
		public const int BILHETE_TIPO_OFFLINE = 0;
		public const int BILHETE_TIPO_ONLINE = 1;
		public const int BILHETE_TIPO_DO_DADO = 5;
		public const int BILHETE_PADRAO_CARTAO = 6;
		public const string TIPO_RESPOSTA_ACK = "660";
		public const string TIPO_RESPOSTA_NACK = "21210";
		public const string TIPO_RESPOSTA_LONG_ACK = "0716";

		public const int PORTA_PADRAO = 3570;


		public const int VETOR_VAZIO = 0 ;
		
		/// <summary>
		/// Packet length is carried in two bytes: size = high * 256 + low, e.g. 500 bytes is sent
		/// as 1 and 244.
		/// </summary>
		public const int BASE_CALCULO_TAMANHO_PACOTE = 256;
		
		/// <summary>
		/// Command codes above 199 are replies the server sends to a terminal POLL, such as 204,
		/// 207, 216, 220 and 230.
		/// </summary>
		public const byte ULTIMO_COMANDO_DE_TRANSMISSAO = 199;
		/// <summary>
		/// Time allowed per transmitted byte, used to scale waits by packet size.
		/// </summary>
		public const int TEMPO_DE_UM_BYTE = 2;

		// comando para sinalizar que não o protocolo entendeu a mensagem
		public const byte COMANDO_INVALIDO = 0x00;

		// comando para indicar que o protocolo conseguiu enviar o pacote
		public const byte COMANDO_ACK = 6;
		
		// comando para indicar que o protocolo não conseguiu enviar o pacote
		public const byte COMANDO_NACK = 21;
		
        // comando que define que o inner vai inciar a transmissão de uma lista de cartões
		public const byte COMANDO_ENVIO_LISTA = 110;
		
        // comando que define que o inner vai inciar a transmissão de uma lista de horários
		public const byte COMANDO_ENVIO_LISTA_HORARIO = 111;

		public const byte COMANDO_ENVIO_LISTA_VARIAVEL = 115;
		
		// comando que define que o inner vai inciar a transmissão de uma lista de acessos offline para uma inner específica
		public const byte COMANDO_ENVIO_LISTA_INNER_ACESSO = 136;

		// comando que define que o servidor estará respondendo a POLL com o envio de um bilhete de acesso offline
		public const byte COMANDO_RECEBER_BILHETE_OFFLINE = 204;
		
		// comando para indicar que o servidor está respondendo um POLL com o envio do bilhete para acesso online
		public const byte COMANDO_RECEBER_DADOS_ONLINE = 207;
		
		// comado de identificação utilizado para o fechamento da sessão de comunicação
		public const byte COMANDO_IDENTIFICACAO = 216;
		
		/// <summary>
		/// Payload length expected with the identification command 216.
		/// </summary>
		public const byte TAMANHO_COMANDO_IDENTIFICACAO = 23;

        public const byte COMANDO_REQUISICAO_BIO = 220;

        public const byte COMANDO_TICKET = 230;		
		public const int TAMANHO_CABECALHO_RESPOSTA = 2;
		
		public const int TAMANHO_CABECALHO_SIMPLES = 3;
		
		public const int TAMANHO_CABECALHO_COMPOSTO = 9;
		
		public const int TAMANHO_CABECALHO_RECEPCAO = 5;
		
		public const int TAMANHO_LONG_ACK = 7;

		/// <summary>
		/// Upper bound on the data portion of one packet; larger lists must be split.
		/// </summary>
		public const int TAMANHO_MAXIMO_DADOS = 500;
		public const int TAMANHO_MAXIMO_LISTA_INNER_NET = 45000;

        /// <summary>
        /// Wait limit for a biometric request, in the same unit as the other timeouts.
        /// </summary>
        public const int TEMPO_MAXIMO_REQUISICAO_BIO = 3000; 
	
		public const string Envio = "E";
		
		public const string RECEBIMENTO = "R";
		
		public const string FINACK = "FINACK";
		
		public const string FALHA_SEND = "FS";
		
		public const string FALHA_RECEIVE = "FR";
    }
}
