using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect;
using Jalvador.PlugIns.HMIDesigner;
using Jalvador.SharedLibrary;
using Jalvador.Tests.P007;
using Xunit;

namespace Jalvador.Tests.P003
{
	/// <summary>
	/// The design as an item of the IDE's project (010's Project) and of its controller. The item descriptors
	/// hold WPF types, so Project's loading and its project file, which go through them, do not run here:
	/// the design is made as its descriptor makes it and handed what Project hands it.
	/// </summary>
	public class DesignProjectTests : IDisposable
	{
		readonly string _folder = Path.Combine(Path.GetTempPath(), "p003_" + Guid.NewGuid().ToString("N"));

		public void Dispose() { if (Directory.Exists(_folder)) Directory.Delete(_folder, true); }

		/// <summary>A new project saved to its file, as File / New Project leaves it.</summary>
		internal static Project NewProject(string folder)
		{
			var project = new Project();
			project.SaveContentToFile(Path.Combine(folder, "Machine.mpv3prj"), ProjectComponent.All, FolderCleanupMode.DoNothing, true);
			return project;
		}

		internal static XmlElement Serialized(string xml)
		{
			var doc = new XmlDocument();
			doc.LoadXml(xml);
			return doc.DocumentElement;
		}

		[Fact]
		public void SavingTheProjectWritesTheDesignIntoItsFolderWhereTheProjectCRCFindsIt()
		{
			var project = NewProject(_folder);
			var design = HMIDesignerTests.Design(project);
			project.Programs.Add(design);

			// Project Save, Save As and the automatic backups: each item's content into the project folder.
			project.SaveContentToFile(project.FileName, ProjectComponent.ItemsContent, FolderCleanupMode.DoNothing, true);

			// GetProjectCRC takes the design's part from its descriptor (GetSerializedItemCRC): the manifest's CRC,
			// and two zero bytes for a missing one, as Program.GetItemCRC gives.
			Assert.Equal(ProjectItemBase.GetFileCRC(design.FileNameAndPath), DesignItem.GetItemCRC("PANEL", null, _folder));
			File.Delete(design.FileNameAndPath);
			Assert.Equal(new byte[2], DesignItem.GetItemCRC("PANEL", null, _folder));
		}

		[Fact]
		public void LoadingADesignFromTheProjectFileLeavesTheProjectClean()
		{
			var project = NewProject(_folder);
			project.IsDirty = false;
			var design = HMIDesignerTests.Design(project);

			// Project.LoadFromFile (its LoadProjectItemFromXml) hands the item its element.
			design.LoadFromXml(Serialized("<Item><Device Platform=\"WindowsCE\" ScreenResolution=\"800, 480\" StartupPage=\"Second.TGD\" />"
				+ "<Page File=\"Main.TGD\" /><Page File=\"Second.TGD\" /></Item>"));

			Assert.True(design.Pages[1].IsStartup);
			Assert.False(design.FileNeedsUpload);
			Assert.False(project.IsDirty);
		}
	}

	/// <summary>
	/// The design sent to the simulator as Controller.TransferToController sends it, and the controller's program
	/// list and checksum compare that the project check (ProjectCheckItem.Build) is made of. Controller runs those
	/// inside CancelableOperation, which holds WPF types: here the same connection calls run directly.
	/// </summary>
	public class DesignOnTheControllerTests : IClassFixture<RunningSimulator>, IDisposable
	{
		readonly ControllerConnection _conn = new ControllerConnection();
		readonly string _folder = Path.Combine(Path.GetTempPath(), "p003_" + Guid.NewGuid().ToString("N"));

		public DesignOnTheControllerTests(RunningSimulator running)
		{
			_conn.Connect(ConnectionSettings.CreateFromXml(XElement.Parse(string.Format(
				"<Connection Type=\"Ethernet\" IP=\"127.0.0.1\" Port=\"{0}\" RemotePort=\"0\" />", running.Simulator.Port))), Context());
		}

		public void Dispose()
		{
			_conn.Disconnect();
			if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
		}

		static TimeoutCommunicationsContext Context() { return new TimeoutCommunicationsContext(30000); }

		[Fact]
		public void TheUploadedDesignIsTheControllersOnlyHMIDesignEntryAndMatchesItsManifest()
		{
			var design = HMIDesignerTests.Design(DesignProjectTests.NewProject(_folder));
			design.LoadFromXml(DesignProjectTests.Serialized("<Item><Device Platform=\"WindowsCE\" ScreenResolution=\"800, 480\" StartupPage=\"Main.TGD\" />"
				+ "<Page File=\"Main.TGD\" /><Page File=\"Second.TGD\" /><Image File=\"logo.png\" /></Item>"));
			foreach (var file in new[] { "Main.TGD", "Second.TGD", "logo.png" })
				File.WriteAllBytes(Path.Combine(_folder, file), new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A });
			design.PrepareForProjectCheck(null);

			// Sync mode: the channel mode the upload runs in.
			Assert.True(_conn.EnableChannelMode(true, true, false, Context()));
			Assert.True(_conn.TransferProgramToController(design.UploadEntries(), PROJECT_ENCRYPTION.KeyType_t.NoKey, "", Context()));

			// UpdateControllerProgramList: an entry of a type the HMI descriptor claims (hmiDesign) becomes a
			// controller item of the check; the pages and the image are listed as binary files, which no
			// descriptor claims, so they are left out of it.
			string dir = null;
			Assert.True(DIR.Execute(_conn.CommandQueue, DIR.Mode_t.Extended, out dir, Context()));
			var listed = new List<Tuple<string, ProgramType_t>>();
			((Controller)FormatterServices.GetUninitializedObject(typeof(Controller))).ParseDirResponse(dir,
				(name, type, codeSize, compiledSize, autorun, editable, isAutorun) => listed.Add(Tuple.Create(name, type)));
			Assert.Equal(4, listed.Count);
			Assert.Equal(new[] { "PANEL" }, listed.Where(e => e.Item2 == ProgramType_t.hmiDesign).Select(e => e.Item1));

			// Build pairs the design with it by name and compares the checksums: a match needs no action.
			var entry = new ProgramProtocol.ProgramEntry(design.FileNameAndPath, design.ItemName, design.Type, design.Storage);
			Assert.True(_conn.ProgramComparePcAndController(new[] { entry }, Context()));
			Assert.True(entry.success);
		}

		[Fact]
		public void PagesAndImagesGoWithTheDesignOnSaveAsAndBothWaysOfTheProjectCheck()
		{
			var files = new[] { "Main.TGD", "Second.TGD", "logo.png" };
			var project = DesignProjectTests.NewProject(_folder);
			var design = HMIDesignerTests.Design(project);
			project.Programs.Add(design);
			design.LoadFromXml(DesignProjectTests.Serialized("<Item><Device Platform=\"WindowsCE\" ScreenResolution=\"800, 480\" StartupPage=\"Second.TGD\" />"
				+ "<Page File=\"Main.TGD\" /><Page File=\"Second.TGD\" /><Image File=\"logo.png\" /></Item>"));
			for (int i = 0; i < files.Length; i++)
				File.WriteAllBytes(Path.Combine(_folder, files[i]), new byte[] { 0x89, 0x50, (byte)i, 0x0D, 0x0A });

			// Save As into a new folder, where the project then points.
			string saved = Path.Combine(_folder, "SavedAs");
			project.SaveContentToFile(Path.Combine(saved, "Machine.mpv3prj"), ProjectComponent.ItemsContent, FolderCleanupMode.DoNothing, true);
			Assert.Equal(new[] { "Main.TGD", "PANEL.HMI", "Second.TGD", "logo.png" }, Directory.GetFiles(saved).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal));

			// The check's Copy to controller (ProjectCheckItem.ResolveItem): the item's file, then SynchronizeMetadata.
			var controller = new HMIDesignerTests.Fake<IController>(new Dictionary<string, Func<object[], object>> {
				["TransferToController"] = a => _conn.TransferProgramToController((IEnumerable<ProgramProtocol.ProgramEntry>)a[0], PROJECT_ENCRYPTION.KeyType_t.NoKey, "", Context()),
				["TransferFromController"] = a => _conn.TransferProgramFromController((IEnumerable<ProgramProtocol.ProgramEntry>)a[0], Context()),
			}).Object;
			Assert.True(_conn.EnableChannelMode(true, true, false, Context()));
			Assert.True(NEW.Execute(_conn.CommandQueue, "ALL", Context()));
			Assert.True(controller.TransferToController(design.UploadEntries().Take(1)));
			design.SynchronizeMetadata(controller, ProjectItemSyncAction.CopyToController);
			string dir = null;
			Assert.True(DIR.Execute(_conn.CommandQueue, DIR.Mode_t.Extended, out dir, Context()));
			var listed = new List<string>();
			((Controller)FormatterServices.GetUninitializedObject(typeof(Controller))).ParseDirResponse(dir,
				(name, type, codeSize, compiledSize, autorun, editable, isAutorun) => listed.Add(name));
			Assert.Equal(new[] { "Main.TGD", "PANEL", "Second.TGD", "logo.png" }, listed.OrderBy(f => f, StringComparer.Ordinal));

			// Create from controller (the check's Copy to project): the item's file is fetched, then LoadContent.
			string created = Path.Combine(_folder, "Created");
			var copy = HMIDesignerTests.Design(DesignProjectTests.NewProject(created));
			((IProjectItem)copy).RemoteState = new HMIDesignerTests.Fake<IProjectItemRemoteState>(new Dictionary<string, Func<object[], object>> {
				["get_Controller"] = a => controller }).Object;
			Assert.True(controller.TransferFromController(copy.UploadEntries().Take(1)));
			copy.LoadContent();
			Assert.Equal(new[] { "Main.TGD", "Second.TGD" }, copy.Pages.Select(p => p.FileName));
			Assert.True(copy.Pages[1].IsStartup);
			Assert.Equal(new[] { "logo.png" }, copy.Images.Select(i => i.Image.FileName));
			foreach (var file in files)
				Assert.Equal(File.ReadAllBytes(Path.Combine(_folder, file)), File.ReadAllBytes(Path.Combine(created, file)));
		}

		[Fact]
		public void CopyToProjectOfADesignWhosePageTheControllerLacksEndsInAnError()
		{
			var design = HMIDesignerTests.Design(DesignProjectTests.NewProject(_folder));
			design.LoadFromXml(DesignProjectTests.Serialized("<Item><Device Platform=\"WindowsCE\" ScreenResolution=\"800, 480\" StartupPage=\"Main.TGD\" />"
				+ "<Page File=\"Main.TGD\" /></Item>"));
			design.PrepareForProjectCheck(null);
			var controller = new HMIDesignerTests.Fake<IController>(new Dictionary<string, Func<object[], object>> {
				["TransferFromController"] = a => _conn.TransferProgramFromController((IEnumerable<ProgramProtocol.ProgramEntry>)a[0], Context()),
			}).Object;
			// The controller holds the manifest alone; ProjectLoad shows an ApplicationException from the check as an error.
			Assert.True(_conn.EnableChannelMode(true, true, false, Context()));
			Assert.True(NEW.Execute(_conn.CommandQueue, "ALL", Context()));
			Assert.True(_conn.TransferProgramToController(design.UploadEntries().Take(1), PROJECT_ENCRYPTION.KeyType_t.NoKey, "", Context()));

			var copy = HMIDesignerTests.Design(DesignProjectTests.NewProject(Path.Combine(_folder, "Created")));
			((IProjectItem)copy).RemoteState = new HMIDesignerTests.Fake<IProjectItemRemoteState>(new Dictionary<string, Func<object[], object>> {
				["get_Controller"] = a => controller }).Object;
			Assert.True(controller.TransferFromController(copy.UploadEntries().Take(1)));
			Assert.Throws<ApplicationException>(() => copy.LoadContent());
		}
	}
}
