/*
 * Holds one day's summary from the fiscal printer as public fields that a driver fills through
 * PreencheMapaResumo and callers read directly. The class is [Serializable], so the field names
 * and types are its serialized form. The caixa program creates an empty instance, passes it by
 * reference to KCMS_MapaResumo or KCMS_ReducaoZ, and then prints every public field by name.
 */
using System;

namespace ClsSerializar {
	// Mapa Resumo do dia, lido do ECF pelo driver: cada valor fica sob o nome da variável do driver
	[Serializable]
	public class MapaResumo {
		/// <summary>
		/// Stays at default(DateTime), which is DateTime.MinValue, until PreencheMapaResumo runs.
		/// </summary>
		public DateTime Dt_Movimento;
		/// <summary>
		/// This and the five int fields below start at 0 on a new instance, which is how they print
		/// when a driver leaves them unfilled.
		/// </summary>
		public int NrEcf;
		public int CooInicial;
		public int CooFinal;
		public int TotCupFiscal;
		public int TotCupCancel;
		public int CooCancelada;
		/// <summary>
		/// This and every decimal field down to CancelamentoNF start at 0; there are thirty of
		/// them, each matching one decimal parameter of PreencheMapaResumo.
		/// </summary>
		public decimal GTDiferenca;
		public decimal GranTotalFinal;
		public decimal GranTotalInicial;
		public decimal ValDeskCupFiscal;
		public decimal ValAcrCupFiscal;
		public decimal ValorNTRegistradoFiscal;
		public decimal ValorISSNF;
		public decimal ValCancCupFiscal;
		public decimal ValDeskSubTotCupFiscal;
		public decimal SubsTributariaICMS;
		public decimal ValCancSubTotCupFiscal;
		public decimal ValorLancamentoGerencial;
		public decimal ICMSAliq;
		public decimal ICMSIsenAliq;
		public decimal ICMSNAliq;
		public decimal ICMSSobreAliq;
		public decimal ReducaoICMSAliq;
		public decimal AcrescimoICMSAliq;
		public decimal CancelamentoICMSAliq;
		public decimal ValorTroco;
		public decimal ValorSangria;
		public decimal ValorSuprimento;
		public decimal ValorConfRedZAnt;
		public decimal ValorEntrada;
		public decimal ValorConferencia;
		/// <summary>
		/// The name groB is kept as it is, since serialization and the caixa printout both use
		/// field names.
		/// </summary>
		public decimal groB;
		public decimal TotOPNF;
		public decimal AcrescimoNF;
		public decimal DescontoNF;
		public decimal CancelamentoNF;

		/// <summary>
		/// Takes 37 positional arguments, one DateTime, six ints and thirty decimals, in the same
		/// order as the fields. Callers must keep that order, because neighbouring arguments of the
		/// same type can be swapped without any compile error.
		/// </summary>
		public bool PreencheMapaResumo(DateTime Dt_Movimento, int NrEcf, int CooInicial, int CooFinal, int TotCupFiscal, int TotCupCancel,
			int CooCancelada, decimal GTDiferenca, decimal GranTotalFinal, decimal GranTotalInicial, decimal ValDeskCupFiscal, decimal ValAcrCupFiscal,
			decimal ValorNTRegistradoFiscal, decimal ValorISSNF, decimal ValCancCupFiscal, decimal ValDeskSubTotCupFiscal, decimal SubsTributariaICMS, decimal ValCancSubTotCupFiscal,
			decimal ValorLancamentoGerencial, decimal ICMSAliq, decimal ICMSIsenAliq, decimal ICMSNAliq, decimal ICMSSobreAliq, decimal ReducaoICMSAliq,
			decimal AcrescimoICMSAliq, decimal CancelamentoICMSAliq, decimal ValorTroco, decimal ValorSangria, decimal ValorSuprimento, decimal ValorConfRedZAnt,
			decimal ValorEntrada, decimal ValorConferencia, decimal groB, decimal TotOPNF, decimal AcrescimoNF, decimal DescontoNF,
			decimal CancelamentoNF) {
			// Each parameter shares its field's name, so the this. prefix is needed; without it,
			// the assignment would only set the parameter to itself.
			this.Dt_Movimento = Dt_Movimento;
			this.NrEcf = NrEcf;
			this.CooInicial = CooInicial;
			this.CooFinal = CooFinal;
			this.TotCupFiscal = TotCupFiscal;
			this.TotCupCancel = TotCupCancel;
			this.CooCancelada = CooCancelada;
			this.GTDiferenca = GTDiferenca;
			this.GranTotalFinal = GranTotalFinal;
			this.GranTotalInicial = GranTotalInicial;
			this.ValDeskCupFiscal = ValDeskCupFiscal;
			this.ValAcrCupFiscal = ValAcrCupFiscal;
			this.ValorNTRegistradoFiscal = ValorNTRegistradoFiscal;
			this.ValorISSNF = ValorISSNF;
			this.ValCancCupFiscal = ValCancCupFiscal;
			this.ValDeskSubTotCupFiscal = ValDeskSubTotCupFiscal;
			this.SubsTributariaICMS = SubsTributariaICMS;
			this.ValCancSubTotCupFiscal = ValCancSubTotCupFiscal;
			this.ValorLancamentoGerencial = ValorLancamentoGerencial;
			this.ICMSAliq = ICMSAliq;
			this.ICMSIsenAliq = ICMSIsenAliq;
			this.ICMSNAliq = ICMSNAliq;
			this.ICMSSobreAliq = ICMSSobreAliq;
			this.ReducaoICMSAliq = ReducaoICMSAliq;
			this.AcrescimoICMSAliq = AcrescimoICMSAliq;
			this.CancelamentoICMSAliq = CancelamentoICMSAliq;
			this.ValorTroco = ValorTroco;
			this.ValorSangria = ValorSangria;
			this.ValorSuprimento = ValorSuprimento;
			this.ValorConfRedZAnt = ValorConfRedZAnt;
			this.ValorEntrada = ValorEntrada;
			this.ValorConferencia = ValorConferencia;
			this.groB = groB;
			this.TotOPNF = TotOPNF;
			this.AcrescimoNF = AcrescimoNF;
			this.DescontoNF = DescontoNF;
			this.CancelamentoNF = CancelamentoNF;
			// Returns true for any input, since no value is checked or compared.
			return true;
		}
	}
}
