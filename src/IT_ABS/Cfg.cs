using System.Configuration;

namespace IT_ABS {
	// Configurações do programa de frente de caixa (appSettings do arquivo .config do programa)
	public static class Cfg {
		// Casas decimais do valor unitário
		public static int NrCasasVlrUnit {
			get {
				int _rt;
				return int.TryParse(ConfigurationManager.AppSettings["NrCasasVlrUnit"], out _rt) ? _rt : 2;
			}
		}
	}
}
