using System.Collections.Generic;
using System.IO;

namespace Kcms.Functions {
	public static class Files {
		// Acrescenta as linhas de um arquivo à lista; arquivo ausente não acrescenta nada
		public static void Read(string Arquivo, ref List<string> Linhas) {
			if(File.Exists(Arquivo))
				Linhas.AddRange(File.ReadAllLines(Arquivo));
		}
	}
}
