/*
 * Request codes for biometric operations. Values are explicit and sparse (1 to 131), so they
 * cannot serve as array indexes, and declaration order carries no meaning.
 */
using System.ComponentModel;

namespace Brimeno.ComunicacaoBio.Enumeradores
{
	public enum RequisicaoBiometrica :  int {
		/// <summary>
		/// Each Description ends with the member's own code, for display through the standard
		/// Description attribute.
		/// </summary>
		[Description("Requisita o modelo da placa Fim - 1")]
		ModeloPlacaFim = 1,
		[Description("Requisita a versão da placa Fim - 2")]
		VersaoPlacaFim = 2,
		[Description("Requisita o número de usuários cadastrados - 3")]
		NumeroUsuariosCadastrados = 3,
		[Description("Requisita a lista de usuários cadastrados em ASC - 10")]
		ListaUsuariosCadastradosASC = 10,
		[Description("Requisita a lista de usuários cadastrados em BCD - 11")]
		ListaUsuariosCadastradosBCD = 11,
		[Description("Requisita template de usuário cadastrado - 20")]
		TemplateUsuarioCadastrado = 20,
		[Description("Requisita exclusão de usuário Biometrico - 21")]
		ExcluirUsuario = 21,
		[Description("Requisita Registro usuário Sensor - 23")]
		RegistrarUsuarioSensor = 23,
		[Description("Requisita verificação do usuário com o dedo no Sensor - 24")]
		VerificarDedoSensor = 24,
		[Description("Requisita se usuário existe - 30")]
		UsuarioExiste = 30,
		[Description("Requisita identificação usuário biométrico - 31")]
		IdentificarUsuario = 31,
		[Description("Requisita receber template pelo sensor - 33")]
		ReceberTemplateBiometrico = 33,
		[Description("Requisita Configurar Identificação, verificação biométrica - 60")]
		ConfigurarIdentificacaoBio = 60,
		[Description("Requisita Ajustes Biométricos - 61")]
		AjustesBiometricos = 61,
		/// <summary>
		/// Listed before MatchTemplate though 131 is greater than 123; only the explicit values
		/// matter.
		/// </summary>
		[Description("Inserir Usuario - 131")]
		InserirUsuario = 131,
		[Description("Match Template - 123")]
		MatchTemplate = 123,
	}
}
