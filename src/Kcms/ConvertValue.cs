using System;

namespace Kcms.Class {
	// Tipo de cálculo do arredondamento
	public enum enmCalcType { Normal }

	public enum enmTipoDescontoAcrescimo { Acrescimo, Desconto }

	public enum enmTipoValorPercentual { Valor, Percentual }

	// Conversões dos valores trocados com os equipamentos: entrada inválida dá 0 ou vazio, nunca uma exceção
	public static class ConvertValue {
		public static decimal ToDecimal(string Valor, enmCalcType TipoCalculo, int Casas) {
			// Normal: arredondamento comercial, metade para cima
			return Math.Round(ToDecimal(Valor), Casas, MidpointRounding.AwayFromZero);
		}

		public static decimal ToDecimal(string Valor) {
			decimal rt = 0;
			try {
				rt = System.Convert.ToDecimal(Valor.Trim());
			}
			catch {
				rt = 0;
			}
			return rt;
		}

		public static int ToInt(object Valor) {
			int rt = 0;
			try {
				rt = System.Convert.ToInt32(Valor);
			}
			catch {
				rt = 0;
			}
			return rt;
		}

		public static string IntToBinary(int Valor) {
			return System.Convert.ToString(Valor, 2);
		}

		// Texto cortado ou completado com espaços até a largura
		public static string ToString(string Texto, int Tamanho) {
			return ToString(Texto).PadRight(Tamanho).Substring(0, Tamanho);
		}

		public static string ToString(object Valor) {
			return Valor == null ? "" : Valor.ToString();
		}

		public static DateTime ToDateTime(string Data) {
			DateTime rt = DateTime.MinValue;
			try {
				rt = System.Convert.ToDateTime(Data);
			}
			catch {
				rt = DateTime.MinValue;
			}
			return rt;
		}
	}
}
