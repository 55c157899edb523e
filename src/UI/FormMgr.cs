/*
 * Shows WinForms forms inside the XNA window by copying their controls into textures. Add makes
 * each form borderless and places it left of x = 0. Each Draw then paints every visible top-level
 * control of every visible form into a Bitmap, copies the pixels into a Texture2D cached per
 * control, and draws it with SpriteBatch at the control's location. A VirtualTextBox also gets its
 * IME clauses, underlines and cursor painted onto its bitmap. The control named lstCandiate is
 * resized to fit its items, and it is moved above the clause being converted. LoadContent has to
 * run before Draw, and a form has to be added before it is shown.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AnimationModel.UI.Forms;

namespace AnimationModel.UI
{
    public class FormMgr
    {
        /// <summary>
        /// Gives Add its window size and is the owner in Show, which casts it to Main, so any other
        /// Game type fails there.
        /// </summary>
        private Game parent;
        private Dictionary<string, Form> formList;
        /// <summary>
        /// One texture per control, reused across frames while its size matches. Hide and Dispose
        /// clear all of them.
        /// </summary>
        private Dictionary<Control, Texture2D> textureList;
        private GraphicsDeviceManager graphics;
        private SpriteBatch spriteBatch;


        public FormMgr(GraphicsDeviceManager g, Game owner)
        {
            this.graphics = g;
            this.parent = owner;
            this.formList = new Dictionary<string, Form>();
            this.textureList = new Dictionary<Control, Texture2D>();
        }
        /// <summary>
        /// Hides and disposes every form, then disposes every cached texture, leaving the manager
        /// empty.
        /// </summary>
        public void Dispose()
        {
            foreach (Form f in formList.Values)
            {
                f.Hide();

                if (!f.IsDisposed)
                    f.Dispose();
            }
            formList.Clear();
            foreach (Texture2D texture in textureList.Values)
                texture.Dispose();
            textureList.Clear();
        }

        /// <summary>
        /// Needs the graphics device to exist, so call it from LoadContent, not from the
        /// constructor.
        /// </summary>
        public void LoadContent()
        {
            spriteBatch = new SpriteBatch(graphics.GraphicsDevice);
        }

        public void Add(string key, Form form, Boolean isFixedSize)
        {
            if(isFixedSize)
                form.Size = new Size(parent.Window.ClientBounds.Width, parent.Window.ClientBounds.Height);

            form.FormBorderStyle = FormBorderStyle.None;
            form.ShowInTaskbar = false;

            // Placing the left edge at -Width keeps the real window out of the visible area. For a
            // form 787 wide, x is -787.
            form.Location = new System.Drawing.Point(-form.Width, 0);
            form.StartPosition = FormStartPosition.Manual;
            // Pixels in the form's back color become transparent in the real window.
            form.TransparencyKey = form.BackColor;
            form.AutoScaleMode = AutoScaleMode.Dpi;

            // Dictionary.Add throws ArgumentException on a duplicate key.
            formList.Add(key, form);
        }

        public void Show(string key)
        {
            // An unknown key throws KeyNotFoundException, unlike SetFormPropaty, Focus and
            // IsFocused.
            formList[key].Show((Main)parent);
        }

        public void Hide(string key)
        {
            formList[key].Hide();
            // All cached textures are disposed and dropped, not just this form's, so they are
            // rebuilt on the next Draw.
            foreach (Texture2D texture in textureList.Values)
                texture.Dispose();
            textureList.Clear();
        }

        public void Draw()
        {
            spriteBatch.Begin();
            foreach (Form f in formList.Values)
            {
                // Only each form's top-level Controls are drawn; nested controls appear only
                // through their parent's bitmap.
                if (f.Visible)
                {
                    foreach (Control c in f.Controls)
                    {
                        if (!c.IsDisposed && c.Visible)
                        {

                            System.Drawing.Rectangle pos = c.Bounds;

                            // A fresh bitmap per control per frame, disposed once it is copied.
                            // Format32bppRgb is 4 bytes per pixel, which matches the 4-byte Color
                            // texture the bytes are copied into.
                            Bitmap bmp = new Bitmap(pos.Width, pos.Height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
                            c.DrawToBitmap(bmp, new System.Drawing.Rectangle(0, 0, pos.Width, pos.Height));

                            // テキストボックスの特別処理
                            if (c.GetType() == typeof(VirtualTextBox))
                            {
                                // Exact type match, so subclasses of VirtualTextBox get no IME
                                // overlay.
                                VirtualTextBox virtualTextBox = (VirtualTextBox)c;
                                System.Drawing.Graphics g = Graphics.FromImage(bmp);
                                SolidBrush brush = new SolidBrush(c.ForeColor);
                                Pen pen = new Pen(brush);

                                string[] s = virtualTextBox.ClauseString;
                                // Parallel to ClauseString, with one attribute for each clause,
                                // indexed by the same i.
                                int[] ar = virtualTextBox.ClauseAttribute;
                                float posX = 0;

                                if (s != null)
                                {
                                    // 文節
                                    for (int i = 0; i < s.Length; i++)
                                    {
                                        // Each clause starts at the cursor plus the widths of the
                                        // clauses before it. With the cursor at x 5 and widths 20
                                        // and 30, the clauses are drawn at 5 and 25.
                                        PointF pt = virtualTextBox.GetCurrentCursorPosition();
                                        pt.X += posX;
                                        g.DrawString(s[i], c.Font, brush, pt);

                                        float w = Util.GetInnerWidth(c, s[i]);

                                        // 入力中
                                        if (ar[i] == (int)VirtualTextBox.ClauseAttributeList.ATTR_TARGET_CONVERTED)
                                        {
                                            pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                                            pen.Width = 2.0f;

                                            // Puts the candidate list's bottom edge at the text
                                            // box's top. With the box at Y 540 and the list 100
                                            // high, the list goes to Y 440, left-aligned with the
                                            // target clause.
                                            int posY = c.Location.Y - formList["CHAT"].Controls["lstCandiate"].Height;
                                            int posX1 = c.Location.X + (int)pt.X;
                                            formList["CHAT"].Controls["lstCandiate"].Location = new System.Drawing.Point(posX1, posY);

                                        }
                                        // 入力候補
                                        else if (ar[i] == (int)VirtualTextBox.ClauseAttributeList.ATTR_CONVERTED)
                                        {
                                            pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                                            pen.Width = 1.0f;
                                        }
                                        // それ以外（英字入力や、候補選択後なども）
                                        else {
                                            pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                                            pen.Width = 1.0f;
                                        }
                                        // Underline at y 17 of the bitmap, inset by 1 pixel at
                                        // each end of the clause.
                                        g.DrawLine(pen, pt.X + 1, 17, pt.X + w - 1, 17);

                                        posX += w;
                                    }
                                }

                                // カーソル
                                if (c.Focused)
                                {
                                    PointF pt = virtualTextBox.GetCurrentCursorPosition();
                                    float cursorX = pt.X;


                                    // The cursor bar goes after the editing string's width,
                                    // measured from the cursor's X, at y 2.
                                    PointF prop = new PointF(Util.GetInnerWidth(c, virtualTextBox.EditingString), 2);
                                    prop.X += cursorX;
                                    g.DrawString("|", c.Font, brush, prop);
                                }
                                pen.Dispose();
                                brush.Dispose();
                                g.Dispose();
                            }

                            // リストボックスの特別処理
                            if (c.Name == "lstCandiate")
                            {
                                ListBox l = (ListBox)c;

                                // One pixel is added per item and the total is capped at 100. With
                                // 5 items of height 13 that gives 70; with 10 items it gives 140,
                                // capped to 100.
                                int height = l.Items.Count * (l.ItemHeight + 1);
                                if (height > 100)
                                    height = 100;

                                // A size change makes the cached texture the wrong size; the
                                // next frame's bitmap shows it, and the check below drops it.
                                if (height != l.Height)
                                {
                                    l.Height = height;
                                }

                                // 幅が可変っていう地獄
                                float width = 0;
                                using (System.Drawing.Graphics gs = l.CreateGraphics())
                                {
                                    foreach (string s in l.Items)
                                    {
                                        // StringFormatで表示幅を取得
                                        SizeF sizeF = gs.MeasureString(s, l.Font, 300);
                                        if (sizeF.Width > width)
                                        {
                                            width = sizeF.Width;
                                        }
                                    }
                                }

                                // ScrollBarがあるときはすこし幅広く。。
                                if (width > 0)
                                {
                                    // Above 7 items, 20 extra pixels leave room for the scroll
                                    // bar.
                                    if(l.Items.Count > 7)
                                        l.Width = (int)width + 20;
                                    else
                                        l.Width = (int)width;
                                }
                                // 候補数が変化するので、サイズが合わないキャッシュは捨て
                                DropMisfitTexture(l, bmp);
                            }
                            System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height);
                            System.Drawing.Imaging.BitmapData bmpData = bmp.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadOnly, bmp.PixelFormat);

                            IntPtr p = bmpData.Scan0;
                            int stride = bmpData.Stride;

                            // A 32-bit row is already a multiple of 4 bytes, so stride is Width*4.
                            // A 110×20 control gives 8800 bytes, the size SetData expects.
                            int pxSize = stride * bmp.Height;

                            byte[] rawImageBuff = new byte[pxSize];

                            System.Runtime.InteropServices.Marshal.Copy(p, rawImageBuff, 0, pxSize);
                            bmp.UnlockBits(bmpData);

                            if (textureList.ContainsKey(c))
                            {
                                try
                                {
                                    // If SetData throws, the error is ignored and the texture
                                    // keeps last frame's image.
                                    textureList[c].SetData(rawImageBuff);
                                } catch(InvalidOperationException) { ; }
                            }
                            else
                            {
                                // One mip level in Color format, sized to the bitmap, so later
                                // SetData calls fit until the control is resized.
                                Texture2D graphicsTexture = new Texture2D(graphics.GraphicsDevice, bmp.Width, bmp.Height, 1, TextureUsage.None, SurfaceFormat.Color);
                                graphicsTexture.SetData(rawImageBuff);

                                textureList.Add(c, graphicsTexture);
                            }
                            bmp.Dispose();

                            // Control coordinates are relative to the form, and the form's
                            // off-screen offset is not applied, so they map straight to the game
                            // screen.
                            Vector2 point = new Vector2(c.Location.X, c.Location.Y);

                            spriteBatch.Draw(textureList[c], point, Microsoft.Xna.Framework.Graphics.Color.White);
                        }
                    }
                }
                
            }
            spriteBatch.End();
            // SpriteBatch changes these render states; resetting them restores depth testing for
            // the 3D drawing of the next frame.
            graphics.GraphicsDevice.RenderState.DepthBufferEnable = true;
            graphics.GraphicsDevice.RenderState.AlphaBlendEnable = false;
            graphics.GraphicsDevice.RenderState.AlphaTestEnable = false;
        }

        /// <summary>
        /// Silently skips an unknown form. If the control is missing, cc[0] throws; a null value
        /// throws at ToString. Find searches nested controls too.
        /// </summary>
        public void SetFormPropaty(string key, string ctrlName, object value)
        {
            Form f = GetForm(key);
            if (f == null)
                return;

            Control[] cc = f.Controls.Find(ctrlName, true);
            cc[0].Text = value.ToString();
        }

        public void Focus(string key, string ctrlName)
        {
            Form f = GetForm(key);
            if (f == null)
                return;

            Control[] cc = f.Controls.Find(ctrlName, true);
            // Only calls Focus when the control isn't focused yet, so holding Enter doesn't
            // refocus it each frame.
            if (!cc[0].Focused)
                cc[0].Focus();
        }

        public Boolean IsFocused(string key, string ctrlName)
        {
            Form f = GetForm(key);
            if (f == null)
                return false;

            Control[] cc = f.Controls.Find(ctrlName, true);
            return cc[0].Focused;
        }
        /// <summary>
        /// Disposes and drops the control's cached texture when it is not the size of the
        /// control's bitmap, so that one that fits is made.
        /// </summary>
        private void DropMisfitTexture(Control c, Bitmap bmp)
        {
            if (textureList.ContainsKey(c) && (textureList[c].Width != bmp.Width || textureList[c].Height != bmp.Height))
            {
                textureList[c].Dispose();
                textureList.Remove(c);
            }
        }

        /// <summary>
        /// Returns null for an unknown key instead of throwing, so the public lookups can skip it.
        /// </summary>
        private Form GetForm(string key)
        {
            Form f = null;
            if (formList.ContainsKey(key))
            {
                f = formList[key];
            }
            return f;
        }
    }
}
