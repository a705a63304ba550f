using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using ObvaDex;
using Xunit;

namespace ObvaDex.Tests
{
	public class SettingsTests
	{
		public enum Mode { CopyOnly, CopyAndDispatch }

		/// <summary>Like AutoDCF's PropertyTags: its own fields plus a list it stores itself.</summary>
		class Tags : IRegistrySerializer
		{
			[RegistryAttribute(DefaultValue="yyyyMMdd")]
			public string DateFormat;
			public string[] Exif = { "110", "9003*" };

			bool IRegistrySerializer.Load(RegistryKey key, RegistryAttribute attr)
			{
				object o = key.GetValue("Exif");
				if (o != null)
					Exif = (string[])o;
				return false;
			}
			bool IRegistrySerializer.Save(RegistryKey key, RegistryAttribute attr)
			{
				key.SetValue("Exif", Exif);
				return false;
			}
		}

		/// <summary>Like AutoDCF's Options.</summary>
		class Options
		{
			[RegistryAttribute(DefaultValue=true)]
			public bool AutoStart;
			[RegistryAttribute(DefaultValue="Explorer")]
			public string Viewer;
			[RegistryAttribute(DefaultValue=Mode.CopyAndDispatch)]
			public Mode CopyDispatchMode;
			[RegistryAttribute(DefaultValue=5, WriteBack=false)]
			public int Threads;
			[RegistryAttribute(Name="Dest")]
			public string CopyPath;
			[RegistryAttribute]
			public Tags PropertyTags = new Tags();
		}

		[Fact]
		public void RegistryAttribute_LoadsDefaultsAndReadsBackWhatWasSaved()
		{
			TestEnv.FirstStart();
			Options o = new Options();
			RegistryAttribute.Load(o);
			Assert.True(o.AutoStart);
			Assert.Equal("Explorer", o.Viewer);
			Assert.Equal(Mode.CopyAndDispatch, o.CopyDispatchMode);
			Assert.Equal(5, o.Threads);
			Assert.Null(o.CopyPath);
			Assert.Equal("yyyyMMdd", o.PropertyTags.DateFormat);

			o.AutoStart = false;
			o.Viewer = "eog";
			o.CopyDispatchMode = Mode.CopyOnly;
			o.Threads = 9;
			o.CopyPath = "/home/user/Pictures";
			o.PropertyTags.DateFormat = "yyyy-MM";
			o.PropertyTags.Exif = new[] { "9003*", "110" };
			RegistryAttribute.Save(o);

			Assert.Equal("/home/user/Pictures", Application2.UserAppDataRegistry.GetValue("Dest"));
			Options r = new Options();
			RegistryAttribute.Load(r);
			Assert.False(r.AutoStart);
			Assert.Equal("eog", r.Viewer);
			Assert.Equal(Mode.CopyOnly, r.CopyDispatchMode);
			Assert.Equal(5, r.Threads);	// not written back
			Assert.Equal("/home/user/Pictures", r.CopyPath);
			Assert.Equal("yyyy-MM", r.PropertyTags.DateFormat);
			Assert.Equal(new[] { "9003*", "110" }, r.PropertyTags.Exif);
		}

		[Fact]
		public void NameValuePair_SelectsAValueThatIsNotInTheList()
		{
			using (ComboBox list = new ComboBox())
			{
				list.Items.AddRange(new object[] { "年月日\tyyyyMMdd", "yyyy-MM" });	// the last item a plain value
				NameValuePair.Create(list, "yyMMdd");	// as OptionDialog after a user format
				Assert.Equal(2, list.Items.Count);	// the plain value gives way to it
				Assert.Equal("yyMMdd", ((NameValuePair)list.SelectedItem).Value);
			}
		}

		[Fact]
		public void FormStateSaver_RestoresTheSavedPositionAndSize()
		{
			TestEnv.FirstStart();
			using (Form first = new Form())
			{
				FormStateSaver.Add(first);	// as MainForm
				first.StartPosition = FormStartPosition.Manual;
				first.Location = new Point(40, 50);
				first.Size = new Size(300, 200);
				first.Show();
				first.Close();
			}
			using (Form next = new Form())
			{
				FormStateSaver.Add(next);
				next.Show();
				Assert.Equal(new Rectangle(40, 50, 300, 200), next.Bounds);
				next.Close();
			}
		}
	}
}
