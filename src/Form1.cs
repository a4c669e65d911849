/*
 * Converts files between raw bytes and hex text in a small WinForms window. One button reads a
 * text file of hex digits, joins its lines and writes the decoded bytes to a .exe file in the same
 * folder. The other reads any file in chunks and writes it as uppercase hex, 32 bytes per line, to
 * a .txt file in the same folder. Both handlers build the output path the same way and ask before
 * replacing an existing file. They share one StringBuilder and clear it before each use, while the
 * title bar shows the progress or result and label1 shows the output path.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Text;

namespace MailConv
{
    public class Form1 : Form
    {
        /// <summary>
        /// Shared text buffer for both conversions; each handler clears it before filling it, so it
        /// carries nothing between runs.
        /// </summary>
        private StringBuilder sb = new StringBuilder();
        /// <summary>
        /// Builds the controls and wires the Load and Click handlers.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            //自前で最大、最小ボタンを動かなくする
            this.MaximizeBox = !this.MaximizeBox;
            //自前で最大、最小ボタンを動かなくする
            this.MinimizeBox = !this.MinimizeBox;
            // Gives the txt-to-exe button the initial focus, so Enter starts that conversion.
            bTtoE.Focus();
        }

        private void bTtoE_Click(object sender, EventArgs e)
        {
            String sPath1, sPath2;
            OpenFileDialog od = new OpenFileDialog();
            // [ファイルの種類] ボックスに表示される選択肢を設定する
            od.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
            // [ファイルの種類] の初期設定を酔うする
            od.FilterIndex = 1;
            // タイトルを設定する
            od.Title = @" txt → exe変換　ファイルを選択してください";
            // ダイアログボックスを閉じる前に現在のディレクトリを復元するようにする
            od.RestoreDirectory = true;

            // ダイアログを表示する
            if (od.ShowDialog() == DialogResult.OK)
            {
                sPath1 = od.FileName;
            }
            else
            {
                sPath1 = "";
            }
            // A cancelled dialog leaves the path empty and the handler does nothing.
            if (sPath1 != "")
            {
                sPath2 = sPath1;
                // Cuts the path after each backslash until only the file name is left:
                // "C:\data\file1.txt" becomes "data\file1.txt", then "file1.txt".
                int i = sPath2.IndexOf(@"\");
                while (i > 0)
                {
                    sPath2 = sPath2.Substring(i + 1);
                    i = sPath2.IndexOf(@"\");
                }
                string sFileName = sPath2;
                // The folder part is everything before the file name at the end of the full path.
                i = sPath1.LastIndexOf(sFileName);
                string sFolder = sPath1.Substring(0, i);
                sPath2 = sFileName;
                // Truncates at the first dot, so "file1.v2.txt" becomes "file1" and the output is
                // "file1.exe".
                i = sPath2.IndexOf(".");
                while (i > 0)
                {
                    sPath2 = sPath2.Substring(0, i);
                    i = sPath2.IndexOf(".");
                }
                string sOutPath = sFolder + sPath2 + ".exe";
                bool bFlg = true;
                if (System.IO.File.Exists(sOutPath))
                {
                    bFlg = false;
                    // The default button is Cancel, so pressing Enter keeps the existing file.
                    if (MessageBox.Show("同じファイルがあります" + Environment.NewLine + Environment.NewLine + "上書きしますか？",
                        "注意",
                        MessageBoxButtons.OKCancel,
                        MessageBoxIcon.Warning,
                        MessageBoxDefaultButton.Button2) == DialogResult.OK) bFlg = true;
                }
                if (bFlg)
                {
                    sb.Clear();
                    this.Text = "変換しています";
                    string sLine = File.ReadAllText(sPath1);
                    char[] dels = { '\r', '\n' };
                    // Line breaks are dropped and the lines are joined, so the 32-bytes-per-line
                    // text written by bEtoT_Click reads back as one digit string.
                    string[] sLineS = sLine.Split(dels, StringSplitOptions.RemoveEmptyEntries);
                    int sLen = 0;
                    foreach (string tmp in sLineS)
                    {
                        sLen += tmp.Length;
                        sb.Append(tmp);
                    }
                    // An odd digit count writes no file at all and shows the failed state.
                    if (sLen % 2 == 0)
                    {
                        // Two hex digits make one byte, so 6 digits give a 3-byte buffer.
                        int sLen2 = sLen / 2;
                        byte[] buff = new byte[sLen2];
                        string s = sb.ToString();
                        try
                        {
                            for (int j = 0; j < sLen2; j++)
                            {
                                string s2 = s.Substring(j * 2, 2);
                                // Each pair of hex digits becomes one byte, so "4D5A" gives the two
                                // bytes 0x4D and 0x5A. A non-hex character throws a FormatException,
                                // which shows the failed state before any file is written.
                                buff[j] = Convert.ToByte(s2, 16);
                            }
                            // File.Create replaces an existing file, which the overwrite prompt
                            // has already allowed.
                            using (var stream = new BinaryWriter(File.Create(sOutPath)))
                            {
                                stream.Write(buff);
                            }
                        }
                        catch (Exception ex)
                        {
                            this.Text = "変換失敗";
                            MessageBox.Show(ex.Message, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                    }
                    else
                    {
                        this.Text = "変換失敗";
                        MessageBox.Show("16進数の桁数が奇数です", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    //e.g. file1.txt -> file1.exe
                    this.Text = "変換終了";
                    // Only a successful write reaches this point, and the label shows the bare
                    // output path.
                    label1.Text = sOutPath;
                }
            }
        }

        /// <summary>
        /// Writes any file as hex text, two uppercase digits per byte, next to the source with a
        /// .txt extension.
        /// </summary>
        private void bEtoT_Click(object sender, EventArgs e)
        {
            String sPath2 = "";
            String sPath1;
            OpenFileDialog od = new OpenFileDialog();
            // [ファイルの種類] ボックスに表示される選択肢を設定する
            od.Filter = "All files (*.*)|*.*";
            // [ファイルの種類] の初期設定を酔うする
            od.FilterIndex = 1;
            // タイトルを設定する
            od.Title = @" exe → txt変換　ファイルを選択してください";
            // ダイアログボックスを閉じる前に現在のディレクトリを復元するようにする
            od.RestoreDirectory = true;

            // ダイアログを表示する
            if (od.ShowDialog() == DialogResult.OK)
            {
                sPath1 = od.FileName;
            }
            else
            {
                sPath1 = "";
            }
            sPath2 = sPath1;
            if (sPath2 != "")
            {
                // Derives the folder and the name up to its first dot just as bTtoE_Click does, so
                // "C:\data\app.exe" gives "C:\data\app.txt".
                int i = sPath2.IndexOf(@"\");
                while (i > 0)
                {
                    sPath2 = sPath2.Substring(i + 1);
                    i = sPath2.IndexOf(@"\");
                }
                string sFileName = sPath2;
                i = sPath1.LastIndexOf(sFileName);
                string sFolder = sPath1.Substring(0, i);
                sPath2 = sFileName;
                i = sPath2.IndexOf(".");
                while (i > 0)
                {
                    sPath2 = sPath2.Substring(0, i);
                    i = sPath2.IndexOf(".");
                }
                string sOutPath = sFolder + sPath2 + ".txt";
                bool bFlg = true;
                if (System.IO.File.Exists(sOutPath))
                {
                    bFlg = false;
                    // Cancel is the default button here too, so Enter declines the overwrite.
                    DialogResult res = MessageBox.Show("同じファイルがあります" + Environment.NewLine + Environment.NewLine + "上書きしますか？", "注意", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
                    if (res == DialogResult.OK)
                    {
                        bFlg = true;
                    }
                }
                if (bFlg)
                {
                    sb.Clear();
                    this.Text = "変換しています";
                    if (sPath1 != "")
                    {
                        using (var stream = new BinaryReader(File.OpenRead(sPath1)))
                        {
                            int iReadSize;
                            const int BufferSize = 2048;
                            byte[] buffer = new byte[BufferSize];
                            int cou = 0;
                            // Reads in 2048-byte chunks until Read returns 0 at the end of the
                            // file.
                            iReadSize = stream.Read(buffer, 0, BufferSize);
                            while (iReadSize > 0)
                            {
                                for (int n = 0; n < iReadSize; n++)
                                {
                                    // X2 pads to two uppercase digits, so byte 10 becomes "0A" and
                                    // every byte adds exactly two characters.
                                    sb.Append(string.Format("{0:X2}", buffer[n]));
                                    cou++;
                                    // The counter runs across chunks, so a line break follows
                                    // every 32nd byte (64 characters), and the last line ends
                                    // without one unless the byte count is a multiple of 32. An
                                    // empty file gives empty text.
                                    if (cou % 32 == 0) sb.Append(Environment.NewLine);
                                }
                                iReadSize = stream.Read(buffer, 0, BufferSize);
                            }
                            stream.Dispose();
                            // This title is set before the write; a failed write replaces it with
                            // the failed text.
                            this.Text = "変換終了";
                            try
                            {
                                // A write failure shows the failed state and its reason, and
                                // label1 keeps its earlier text.
                                File.WriteAllText(sOutPath, sb.ToString());
                                label1.Text = "Save File Name: " + sOutPath;
                            }
                            catch (Exception ex)
                            {
                                this.Text = "変換失敗";
                                MessageBox.Show(ex.Message, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            // Empties the buffer after the write whether or not the write
                            // succeeded.
                            sb.Clear();
                        }
                    }
                }
            }
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Disposes the designer container when disposing; components stays null in this class, so
        /// only the base disposal runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Places the two buttons side by side at the top and the auto-sized label below them for
        /// the output path.
        /// </summary>
        private void InitializeComponent()
        {
            this.bEtoT = new System.Windows.Forms.Button();
            this.bTtoE = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // bEtoT
            // 
            this.bEtoT.Location = new System.Drawing.Point(172, 10);
            this.bEtoT.Margin = new System.Windows.Forms.Padding(2);
            this.bEtoT.Name = "bEtoT";
            this.bEtoT.Size = new System.Drawing.Size(149, 29);
            this.bEtoT.TabIndex = 0;
            this.bEtoT.Text = "Exe ファイルを Txt ファイルに";
            this.bEtoT.UseVisualStyleBackColor = true;
            this.bEtoT.Click += new System.EventHandler(this.bEtoT_Click);
            // 
            // bTtoE
            // 
            this.bTtoE.Location = new System.Drawing.Point(7, 7);
            this.bTtoE.Margin = new System.Windows.Forms.Padding(2);
            this.bTtoE.Name = "bTtoE";
            this.bTtoE.Size = new System.Drawing.Size(151, 32);
            this.bTtoE.TabIndex = 1;
            this.bTtoE.Text = "Txt ファイルを Exe ファイルに";
            this.bTtoE.UseVisualStyleBackColor = true;
            this.bTtoE.Click += new System.EventHandler(this.bTtoE_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("MS UI Gothic", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label1.Location = new System.Drawing.Point(12, 50);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(0, 23);
            this.label1.TabIndex = 2;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(329, 75);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.bTtoE);
            this.Controls.Add(this.bEtoT);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "Form1";
            this.Text = "　Exe Text 変換";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        /// <summary>
        /// Left null because InitializeComponent creates no components that need this container.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private Button bEtoT;
        private Button bTtoE;
        private Label label1;


    }
}
