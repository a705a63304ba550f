/*
 * A file text box preset for WAV files that starts browsing in Sound.MediaFolder and shows paths
 * inside that folder relative to it.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using Microsoft.Win32;
using GlueW32;

//--------------------------------------------------------
namespace ObvaDex {
//--------------------------------------------------------

/// <summary>
/// FileTextBox の WAV 限定版
/// </summary>
public class SoundFileTextBox : FileTextBox {
	private System.ComponentModel.IContainer components = null;

	//--------------------------------------------------------
	public SoundFileTextBox() {
		InitializeComponent();

		DefaultDefaultExt="wav";
		DefaultFilter="サウンド (*.wav)|*.wav";
		DefaultInitialDirectory = Sound.MediaFolder;
	}

	//--------------------------------------------------------
	protected override void Dispose( bool disposing ) {
		if( disposing ) {
			if( components != null ) {
				components.Dispose();
			}
		}
		base.Dispose( disposing );
	}

	#region Windows フォーム デザイナで生成されたコード 
	private void InitializeComponent() {
		this.components = new System.ComponentModel.Container();
	}
	#endregion

	/// <summary>
	/// A path under the media folder is shortened, e.g. with MediaFolder C:\Media the value
	/// C:\Media\ding.wav is stored as ding.wav. The separator is appended first, so a sibling
	/// folder such as C:\MediaX is left unchanged. StartsWith here compares with case.
	/// </summary>
	public override string Text {
		set {
			string s = value;
			string mediaFolder = Sound.MediaFolder;
			if (!mediaFolder.EndsWith(@"\")) mediaFolder += @"\";
			if (s.StartsWith(mediaFolder)) {
				s = s.Substring(mediaFolder.Length);
			}
			base.Text = s;
		}
		get {
			return base.Text;
		}
	}
}

//--------------------------------------------------------
}
//--------------------------------------------------------
