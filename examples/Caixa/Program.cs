/*
 * Runs a console front end for a fiscal printer driver. It reads standard input line by line, and
 * each non-blank line names a KCMS_ method of DLL_IMP without its prefix, followed by the
 * arguments, all separated by ';'. Executa finds the overloads by reflection, Converte turns the
 * text arguments into the parameter types, the chosen overload runs on one shared IT_ELG1E driver,
 * and Mostra prints the return value and every by-reference value the driver filled in. The pt-BR
 * culture is set before any command, so all conversions read numbers and dates in that culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using ClsSerializar;
using IT_ABS;

namespace Caixa {
	// Faz a parte do programa de frente de caixa: cria o driver e entrega a ele cada comando digitado,
	// uma chamada KCMS_ por linha: o nome sem o prefixo e os argumentos separados por ';'
	class Program {
		static void Main() {
			// Converte parses with CurrentCulture, so under pt-BR the text "1,50" becomes the
			// decimal 1.5.
			CultureInfo ptBR = new CultureInfo("pt-BR");
			Thread.CurrentThread.CurrentCulture = ptBR;
			Thread.CurrentThread.CurrentUICulture = ptBR;
			// One driver instance serves every command, so state such as Consumidor carries over
			// from line to line.
			DLL_IMP ecf = new IT_ELG1E.IT_ELG1E();

			string linha;
			// ReadLine returns null at the end of input, which ends the loop; blank lines are
			// skipped.
			while((linha = Console.ReadLine()) != null) {
				if(linha.Trim() != "")
					Executa(ecf, linha.Trim());
			}
		}

		static void Executa(DLL_IMP ecf, string linha) {
			string[] partes = linha.Split(';');
			// For "AbrirPorta;COM1", the method is KCMS_AbrirPorta and args is ["COM1"]; a line
			// without ';' gives an empty args list.
			List<string> args = partes.Skip(1).ToList();
			// Os valores por referência não são digitados: o driver os devolve
			// As sobrecargas com menos parâmetros de texto são tentadas primeiro: texto aceita qualquer argumento
			MethodInfo[] mesmoNome = typeof(DLL_IMP).GetMethods().Where(m => m.Name == "KCMS_" + partes[0]).ToArray();
			// Example: "EmitirRecebimentoNaoFiscal;1;10,00;2" matches both three-argument
			// overloads. The int overload has two string parameters and the other has three, so
			// the int overload is tried first, and if "2" were not a number, the string overload
			// would run next.
			MethodInfo[] chamadas = mesmoNome
				.Where(m => m.GetParameters().Count(p => !p.ParameterType.IsByRef) == args.Count)
				.OrderBy(m => m.GetParameters().Count(p => p.ParameterType == typeof(string))).ToArray();
			if(chamadas.Length == 0) {
				// When the name exists but no overload takes that many arguments, each overload's
				// typed parameter names are listed.
				if(mesmoNome.Length > 0)
					Console.WriteLine("Argumentos errados para " + partes[0] + ": " + string.Join(" | ", mesmoNome
						.Select(m => string.Join(";", m.GetParameters().Where(p => !p.ParameterType.IsByRef).Select(p => p.Name)))));
				else
					Console.WriteLine("Chamada desconhecida: " + partes[0]);
				return;
			}

			string erro = "";
			// The first overload whose arguments convert is invoked. Conversion errors move on to
			// the next overload, and only the last error message reaches the final line.
			foreach(MethodInfo chamada in chamadas) {
				object[] valores;
				try {
					valores = Converte(chamada.GetParameters(), args);
				}
				catch(Exception ex) {
					erro = ex.Message;
					continue;
				}
				object rt;
				try {
					// Invoke writes the driver's by-reference outputs back into valores, which
					// Mostra then reads.
					rt = chamada.Invoke(ecf, valores);
				}
				catch(TargetInvocationException ex) {
					// A driver exception arrives wrapped, and its inner message is printed; no
					// other overload is tried after a call has run.
					Console.WriteLine(partes[0] + " falhou: " + ex.InnerException.Message);
					return;
				}
				Mostra(partes[0], rt, chamada.GetParameters(), valores);
				return;
			}
			Console.WriteLine("Argumento inválido para " + partes[0] + ": " + erro);
		}

		static object[] Converte(ParameterInfo[] parametros, List<string> args) {
			object[] valores = new object[parametros.Length];
			// Index a advances only over typed parameters, since by-reference slots take no text.
			int a = 0;
			for(int i = 0; i < parametros.Length; i++) {
				Type tipo = parametros[i].ParameterType;
				// By-reference slots get a default value: 0 for numbers, the zero member for
				// enums, and a new empty MapaResumo.
				if(tipo.IsByRef)
					valores[i] = Activator.CreateInstance(tipo.GetElementType());
				else if(tipo == typeof(List<string>))
					valores[i] = args[a++].Split('|').ToList();
				else if(tipo.IsEnum)
					valores[i] = Enum.Parse(tipo, args[a++].Trim(), true);
				else
					valores[i] = Convert.ChangeType(args[a++], tipo, CultureInfo.CurrentCulture);
			}
			return valores;
		}

		static void Mostra(string nome, object rt, ParameterInfo[] parametros, object[] valores) {
			List<string> lista = rt as List<string>;
			// A list result is joined with ", "; a bool prints as True or False.
			Console.WriteLine(nome + ": " + (lista != null ? string.Join(", ", lista) : rt));
			for(int i = 0; i < parametros.Length; i++) {
				if(!parametros[i].ParameterType.IsByRef)
					continue;
				MapaResumo MP = valores[i] as MapaResumo;
				if(MP == null)
					Console.WriteLine("  " + parametros[i].Name + " = " + valores[i]);
				else {
					// A MapaResumo is shown field by field, so adding or renaming a field changes
					// this output.
					foreach(FieldInfo campo in typeof(MapaResumo).GetFields())
						Console.WriteLine("  " + campo.Name + " = " + campo.GetValue(MP));
				}
			}
		}
	}
}
