/*
 * Defines what a fiscal printer driver must offer as abstract KCMS_ methods, and each concrete
 * driver subclasses it. The base adds two concrete members: the Consumidor field shared by the
 * instance, and KCMS_getInfoSup, which reads the appSettings key InfoSup. The caixa program finds
 * methods by the name after "KCMS_" and by how many non-ref parameters they have, so each name,
 * overload arity and parameter type here is also that program's command syntax.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using ClsSerializar;
using Kcms.Class;

namespace IT_ABS {
	// Contrato que o programa de frente de caixa entrega aos drivers de ECF: o programa só chama o driver por estes métodos
	public abstract class DLL_IMP {
		/// <summary>
		/// The caixa program parses enums by member name without regard to case, so "mfd" selects
		/// MFD, and renaming a member changes the accepted input.
		/// </summary>
		public enum _Status { ImpressoraOnLine, GavetaAberta, MFD, ReducaoZPendente }
		/// <summary>
		/// A by-reference _RetornoStatus starts as SIM, the zero member, until the driver writes to
		/// it.
		/// </summary>
		public enum _RetornoStatus { SIM, NAO, GAVETA42, GAVETA50, MFDBAIXA, MFDOK }
		public enum _TipoValor { NrCupom }

		public class _Consumidor {
			/// <summary>
			/// Each field starts as "" rather than null.
			/// </summary>
			public string Cpf_Cnpj = "";
			public string Nome = "";
			public string Endereco = "";
		}

		// Consumidor identificado para o próximo cupom
		public _Consumidor Consumidor = new _Consumidor();

		// Mensagens configuradas para o rodapé do cupom, cada linha terminada em "\n"
		public string KCMS_getInfoSup() {
			string _rt = "";
			string Mensagens = ConfigurationManager.AppSettings["InfoSup"];
			if(!string.IsNullOrEmpty(Mensagens)) {
				// With InfoSup set to "A|B", the result is "A\nB\n"; a missing or empty key gives
				// "".
				foreach(string Linha in Mensagens.Split('|'))
					_rt += Linha + "\n";
			}
			return _rt;
		}

		#region Rotinas Principais
		public abstract bool KCMS_AbrirPorta(string porta);
		public abstract bool KCMS_FecharPorta(string porta);
		#endregion

		#region Rotinas de Status
		/// <summary>
		/// Ref parameters carry results out; the caixa program passes default values and prints
		/// them after the call.
		/// </summary>
		public abstract bool KCMS_LerStatus(_Status Status, ref _RetornoStatus RetornoStatus);
		public abstract bool KCMS_LerValor(_TipoValor TipoValor, ref decimal Valor);
		#endregion

		#region Rotinas Diversas
		public abstract bool KCMS_AbrirGaveta();
		public abstract bool KCMS_VerificaPapel(ref _RetornoStatus statusPapel);
		/// <summary>
		/// The two overloads differ only in arity, so two or three command arguments choose between
		/// them.
		/// </summary>
		public abstract bool KCMS_IdentificaConsumidor(string CNPJ_CPF, string RazaoSocial);
		public abstract bool KCMS_IdentificaConsumidor(string CNPJ_CPF, string RazaoSocial, string Endereco);
		public abstract bool KCMS_Nfp(DateTime DtMovto);
		#endregion

		#region Rotinas de Cupom Fiscal
		/// <summary>
		/// Takes no typed argument, so the command "AbrirCupom" alone calls it, and the number
		/// comes back through NrCupom.
		/// </summary>
		public abstract bool KCMS_AbrirCupom(ref int NrCupom);
		public abstract bool KCMS_VenderItem(string Codigo, string Descricao, string Aliquota, decimal Qtde, string Unidade, decimal VlrUntario, decimal VlrAdicional);
		public abstract bool KCMS_CancelarItem(int NrItem);
		public abstract bool KCMS_FechamentoEspecial();
		public abstract bool KCMS_TotalizarCupom(decimal VlrCompra, decimal VlrAdicional);
		public abstract bool KCMS_PagandoCupom(decimal VlrPago, int FormaPGTO);
		/// <summary>
		/// On the command line, the list is one argument split on '|'.
		/// </summary>
		public abstract bool KCMS_FecharCupom(List<string> MensagemPromocional);
		public abstract bool KCMS_CancelarCupom();
		public abstract bool KCMS_EmitirDocVinculado(List<string> Linhas, int NrCupom);
		public abstract bool KCMS_EmitirDocVinculado(List<string> Linhas, int NrCupom, int NrParcelas);
		#endregion

		#region Rotinas de Não Fiscal
		public abstract bool KCMS_EmitirRelatGerencial(List<string> Linhas);
		/// <summary>
		/// The caixa program prints the returned list joined with ", ".
		/// </summary>
		public abstract List<string> KCMS_GetTotalizadoresNaoFiscais();
		public abstract bool KCMS_EmitirRecebimentoNaoFiscal(string indiceTotalizador, decimal valorRecebimento, string formaPagto);
		/// <summary>
		/// Has the same arity as the string overload, so the caixa program tries this one first and
		/// falls back to the string one when the last argument is not an integer.
		/// </summary>
		public abstract bool KCMS_EmitirRecebimentoNaoFiscal(string indiceTotalizador, decimal valorRecebimento, int idFormaPagamento);
		public abstract bool KCMS_AbrirRecebimentoNaoFiscal();
		/// <summary>
		/// The two enums come from Kcms.Class and are given by name, for example
		/// "1;Desconto;Percentual;5,00;100,00".
		/// </summary>
		public abstract bool KCMS_DescontoAcrescimoRecebimentoNaoFiscal(int Indice_do_Totalizador_Nao_Fiscal, enmTipoDescontoAcrescimo Acresc_ou_Desc, enmTipoValorPercentual Tipo_Acresc_Desc, decimal Valor_Acresc_Desc, decimal Valor_Recebimento);
		public abstract bool KCMS_PagarRecebimentoNaoFiscal(string Descricao_da_Forma_Pagamento, decimal Valor_da_Forma_Pagamento, string Texto_Livre);
		public abstract bool KCMS_FecharRecebimentoNaoFiscal(string Mensagem);
		public abstract bool KCMS_CancelarCupomNF();
		#endregion

		#region Rotinas de Redução Z
		/// <summary>
		/// The caixa program passes a new, all-zero MapaResumo and lists its fields after the call.
		/// </summary>
		public abstract bool KCMS_MapaResumo(ref MapaResumo MP);
		public abstract bool KCMS_LeituraX();
		public abstract bool KCMS_ReducaoZ(DateTime DataHora, ref MapaResumo MP);
		#endregion

		#region Rotinas de Suprimento/Sangria/Contra-Vale
		public abstract bool KCMS_Sangria(decimal Valor);
		public abstract bool KCMS_Suprimento(decimal Valor);
		public abstract bool KCMS_ContraVale(decimal Valor);
		#endregion

		#region Rotinas de Cheques
		public abstract bool KCMS_AutenticarDocumento(string TextoAutenticacao);
		/// <summary>
		/// Valor is text here rather than decimal, so it passes through without culture conversion.
		/// </summary>
		public abstract bool KCMS_ImpressaoDeCheque(string NumeroBanco, string Valor, string Favorecido, string Cidade, string Mensagem);
		#endregion
	}
}
