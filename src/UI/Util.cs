/*
 * Two UI helpers. One is a frame-rate counter that the caller ticks once per update; it recomputes
 * its figure each time more than 500 ms of real time have passed. The other is a static
 * measurement of how wide a string draws in a control's font and client area.
 */
using System.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.Windows.Forms;

namespace AnimationModel.UI
{
    class Util
    {
        //fps

        private int Frame;
        /// <summary>
        /// Last holds the TotalRealTime, in milliseconds, of the last recompute, and Frame counts
        /// the calls made since then.
        /// </summary>
        private double Last;
        private double fps;

        public Util()
        {
        }

        /// <summary>
        /// FPSを計測する
        /// NOTE:ゲームクラスのUpdate(Method)にて
        /// </summary>
        /// <param name="gameTime"></param>
        internal string GetFPS(GameTime gameTime)
        {
            var tm = gameTime.TotalRealTime.TotalMilliseconds; 
            Frame++;
            // For example, 31 calls over 510 ms give 31 / 0.51 ≈ 60.78. Between recomputes, the
            // previous figure is returned again with two decimals.
            if (500 < tm - Last)
            {
                double st = (tm - Last) / 1000; fps = Frame / st;
                Last = tm;
                Frame = 0;
            }
            return this.fps.ToString("0.00");
        }

        internal static float GetInnerWidth(System.Windows.Forms.Control c, string s)
        {
            using (var g = c.CreateGraphics())
            {

                // An empty string returns 0 before any measuring; the using block still disposes
                // the Graphics.
                if (s.Length == 0)
                {
                    return 0;
                }

                var sf = new System.Drawing.StringFormat();
                //文字列全体の範囲を得られるように設定
                System.Drawing.CharacterRange[] cr = { new System.Drawing.CharacterRange(0, s.Length) };
                sf.SetMeasurableCharacterRanges(cr);

                //文字列の情報を取得
                RectangleF r = c.ClientRectangle; //表示する範囲
                // One character range covering the whole string yields one region, and the width
                // of its bounds is the result.
                Region[] region = g.MeasureCharacterRanges(s, c.Font, r, sf);
                RectangleF b1 = region[0].GetBounds(g);
                region[0].Dispose();
                sf.Dispose();
                return b1.Width;
            }
        }
    }
}
