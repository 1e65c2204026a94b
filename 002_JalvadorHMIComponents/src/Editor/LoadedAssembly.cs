using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.IO;
using Jalvador.HMIComponents.Properties;

namespace Jalvador.HMIComponents.Editor
{
	/// <summary>
	/// Описывает сборку, загруженную в редактор. К таким сборкам относится, например,
	/// HMILib.dll (notepad - тоже сборка).
	/// </summary>
	internal class LoadedAssembly
	{
		#region .ctor and .cctor
		
		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="LoadedAssembly"/>.
		/// </summary>
		/// <param name="asm">Сборка, информацию о которой необходимо сохранить.</param>
		public LoadedAssembly(Assembly asm):this(asm, true)
		{
		}

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="LoadedAssembly"/>.
		/// </summary>
		/// <param name="asm">Сборка, информацию о которой необходимо сохранить.</param>
		/// <param name="exportToTGD">Определяет, следует ли записывать информацию о сборке в TGD.</param>
		public LoadedAssembly(Assembly asm, bool exportToTGD)
		{
			if (asm == null) throw new ArgumentNullException("asm");
			
			Assembly = asm;
			_assemblyName = asm.GetName();
			ExportToTGD = exportToTGD;
		}

		/// <summary>
		/// The registry starts with the Windows Forms assembly, registered as not exported. So
		/// GetAssemblyName returns null for its types, and the fallback search in
		/// ResolveControlType can find types such as TextBox there.
		/// </summary>
		static LoadedAssembly()
		{
			_assemblies = new Dictionary<string, LoadedAssembly>();
			RegisterLoadedAssembly(typeof(Control).Assembly, false);
		}
		#endregion


		#region Attributes and public properties

		/// <summary>
		/// Возвращает объект <see cref="Assembly"/>, с которой связан данный экземпляр.
		/// </summary>
		/// <value><see cref="Assembly"/></value>
		public Assembly Assembly { get; private set; }

		/// <summary>
		/// Определяет, следует ли сохранять информацию об этой сборке в тгд.
		/// </summary>
		/// <value>true - информация будет сохраняться</value>
		public bool ExportToTGD { get; private set; }

		private AssemblyName _assemblyName;
		public AssemblyName AssemblyName
		{
			get { return _assemblyName; }
		}
		#endregion

		#region public static methods
		/// <summary>
		/// Регистрация загружаемой сборки в системе. Для того, чтобы можно было сохранить
		/// загружаемые с дизайном типы объектов и использовать их в TGD, нужно вызвать этот метод.
		/// </summary>
		/// <param name="asm">Регистрируемая сборка.</param>
		/// <param name="exportToTGD">Следует ли сохранять информацию о сборке в тгд.</param>
		public static void RegisterLoadedAssembly(Assembly asm, bool exportToTGD)
		{
			string assemblyName;

			// Lookup and replacement happen under one lock. A different Assembly object with the
			// same simple name replaces the earlier entry and its export flag. The same object
			// keeps the existing entry and the flag it was first registered with.
			lock (_assemblies) {
				assemblyName = asm.GetName().Name;

				LoadedAssembly loadedAsm;
				if (!_assemblies.TryGetValue(assemblyName, out loadedAsm) || loadedAsm.Assembly != asm) {
					loadedAsm = new LoadedAssembly(asm, exportToTGD);
					_assemblies[assemblyName] = loadedAsm;
				}
			}
		}

		/// <summary>
		/// Выполняет загрузку указанной сборки, после этого она регистрируется и доступна
		/// для пользователя.
		/// </summary>
		/// <param name="assemblyFile">Полное имя файла сборки.</param>
		/// <param name="exportToTGD">Следует ли сохранять информацию из загруженной сборки в тгд.</param>
		/// <returns>Объект, представляющий загруженную сборку.</returns>
		public static Assembly LoadAndRegisterAssembly(string assemblyFile, bool exportToTGD)
		{
			Assembly newAssembly;

			lock (_assemblies) {
				string fileName = Path.GetFileNameWithoutExtension(assemblyFile);
				// A registered assembly is reused only when its simple name equals the file name
				// without extension, ignoring case. Otherwise the file is loaded with LoadFile.
				LoadedAssembly loadedAsm = _assemblies.Values.FirstOrDefault(
					a => String.Compare(a.AssemblyName.Name, fileName, true) == 0);

				if (loadedAsm != null) {
					newAssembly = loadedAsm.Assembly;
				} else {
					newAssembly = Assembly.LoadFile(assemblyFile);

					string assemblyName = newAssembly.GetName().Name;
					// Keyed by simple name, so this overwrites any entry that has the same simple
					// name.
					_assemblies[assemblyName] = new LoadedAssembly(newAssembly, exportToTGD);
				}
			}

			return newAssembly;
		}

		/// <summary>
		/// Возвращает имя сборки, в которую входит тип.
		/// </summary>
		/// <param name="type">Тип, для которого определяется сборка.</param>
		/// <returns>Если сборка зарегистрирована, но информацию о ней не следует сохранять в TGD, то будет возвращено null.</returns>
		public static string GetAssemblyName(Type type)
		{
			// Registered with ExportToTGD false gives null. An unregistered assembly still gives
			// its simple name.
			string assemblyName = type.Assembly.GetName().Name;
			LoadedAssembly loadedAsm;

			if (_assemblies.TryGetValue(assemblyName, out loadedAsm)){
				return loadedAsm.ExportToTGD ? loadedAsm.AssemblyName.Name : null;
			} else {
				// Имя сборки, в которой располагается тип, все равно сохранить необходимо, без него
				// мы не сможем загрузить элемент управления!!!!
				return assemblyName;
			}
			
		}

		/// <summary>
		/// Возвращает тип элемента управления.
		/// </summary>
		/// <param name="assemblyName">Имя сборки, содержащей тип элемента управления.</param>
		/// <param name="typeName">Полное имя типа элемента управления.</param>
		/// <returns>Объект, описывающий требуемый тип элемента управления, если он найден, либо null.</returns>
		public static Type ResolveControlType(string assemblyName, string typeName)
		{
			Type result = null;
			if (!string.IsNullOrEmpty (assemblyName)) {
				Assembly asm = null;
				// An unregistered name is loaded by Assembly.Load and registered as exported.
				if (!_assemblies.ContainsKey (assemblyName)) {
					asm = Assembly.Load (assemblyName);
					if (asm != null) {
						RegisterLoadedAssembly (asm, true);
					} else {
						throw new ApplicationException (Localizable.StrCannotLoadAssembly+assemblyName);
					}
				} else
					asm = _assemblies [assemblyName].Assembly;

				result = asm.GetType(typeName);
			}
			if (result == null) {
				// Фикс к №24781 - ложная ссылка в картинке, например,
				// дальше ищем System.Windows.Forms.TextBox или Jalvador.HMI.Controls.TVBUnknown
				string fallBackPathType = typeName;

				// Two passes over assemblies registered with ExportToTGD false. The first looks
				// for the requested name, the second for the TVBUnknown placeholder. An empty
				// assemblyName goes straight here. The result is still null if neither name is
				// found.
				for (int j = 0; j < 2; j++) {
					foreach (LoadedAssembly assemblyInfo in _assemblies.Values)
					{
						if (!assemblyInfo.ExportToTGD)
						{
							result = assemblyInfo.Assembly.GetType(fallBackPathType);
							if(result != null)
								break;
						}
					}

					if(result == null)
					{
						fallBackPathType = "Jalvador.HMI.Controls.TVBUnknown";
					}
				}
			}
			return result;
		}
		#endregion

		#region attributes

		/// <summary>
		/// Ключ - имя сборки без расширения и пути.
		/// </summary>
		private static Dictionary<string, LoadedAssembly> _assemblies;
		#endregion

	}
}
