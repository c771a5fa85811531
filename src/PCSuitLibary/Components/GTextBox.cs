/*
 * Text box that draws its own one-pixel border over the native one: green (#66AA00) with black
 * text while focused, grey (#CCCCCC) with grey (#666666) text otherwise. The focus handlers redraw
 * the border at once. WndProc redraws it after the base handles two specific window messages, so
 * the border ends up on top of the base drawing. ResetBorderColor does the drawing through the
 * window's device context.
 */
#region

using System;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace PCSuitLibary.Components
{
    public class GTextBox : TextBox
    {
        #region 成员变量....

        /// <summary>
        ///  圆角背景颜色
        /// </summary>
        private Color objcolor;

        #endregion

        #region 构造函数 GTextBox().....

        public GTextBox()
        {
            BorderStyle = BorderStyle.FixedSingle;
            BackColor = Color.White;
            LostFocus += LostFocusEvent;
            GotFocus += GotFocusEvent;
            UpdateStyles();
            // Reading Handle creates the window if it does not exist yet, so the first border can
            // be drawn during construction.
            if (Focused)
            {
                Color tmpcolor = ColorTranslator.FromHtml("#66AA00");
                ResetBorderColor(Handle, this, 1, tmpcolor);
            }
            else
            {
                Color tmpcolor = ColorTranslator.FromHtml("#CCCCCC");
                ResetBorderColor(Handle, this, 1, tmpcolor);
            }
        }

        #endregion

        #region 获取焦点 private void GotFocusEvent(object sender, System.EventArgs e).....

        /// <summary>
        /// 获取焦点
        /// </summary>
        private void GotFocusEvent(object sender, EventArgs e)
        {
            ForeColor = Color.Black;
            Color tmpcolor = ColorTranslator.FromHtml("#66AA00");
            ResetBorderColor(Handle, this, 1, tmpcolor);
        }

        #endregion

        #region 事件 失去焦点 private void LostFocusEvent(object sender, System.EventArgs e) .....

        /// <summary>
        /// 事件 失去焦点
        /// </summary>
        private void LostFocusEvent(object sender, EventArgs e)
        {
            ForeColor = ColorTranslator.FromHtml("#666666");
            Color tmpcolor = ColorTranslator.FromHtml("#CCCCCC");
            ResetBorderColor(Handle, this, 1, tmpcolor);
        }

        #endregion

        #region protected override void WndProc(ref Message m).....

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);

            // Runs after base.WndProc, so for these two messages the border is drawn over whatever
            // the base drew, and the text colour is set to match the focus state.
            if (m.Msg == 0x000F || m.Msg == 0x0133)
            {
                Color color;
                if (Focused)
                {
                    ForeColor = Color.Black;
                    color = ColorTranslator.FromHtml("#66AA00");
                }
                else
                {
                    ForeColor = ColorTranslator.FromHtml("#666666");
                    color = ColorTranslator.FromHtml("#CCCCCC");
                }

                ResetBorderColor(m.HWnd, this, 1, color);
            }
        }

        #endregion

        #region protected override void OnGotFocus(EventArgs e).....

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e); // 使用类以前定义的消息引发事件。
        }

        #endregion

        #region protected override void OnLostFocus(EventArgs e).....

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e); // 使用类以前定义的消息引发事件。
        }

        #endregion

        #region 重新绘制边框颜色 internal static void ResetBorderColor(this.Handle, this, 1, color).....

        /// <summary>
        /// Draws a rectangle of pen width Nwidth along the window's outer edge, from 0,0 with size
        /// Width−Nwidth by Height−Nwidth, so the line stays inside the window; for a 100×20 control
        /// with width 1 that is 99×19.
        /// </summary>
        internal static void ResetBorderColor(IntPtr handle, Control control, int Nwidth, Color objcolor)
        {
            Pen myPen;
            myPen = new Pen(objcolor, Nwidth);

            IntPtr ptrDC = CoreUtils.DeviceMgr.Utility.Win32Api.GetWindowDC(handle);
            // A zero handle means no device context was obtained, so nothing is drawn and nothing
            // is released.
            if (ptrDC.ToInt32() != 0)
            {
                if (myPen != null)
                {
                    Graphics g = Graphics.FromHdc(ptrDC);
                    
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    
                    g.DrawRectangle(
                        myPen,
                        0, 0,
                        control.Width - Nwidth,
                        control.Height - Nwidth);
                    g.Dispose();
                    myPen.Dispose();
                }

                CoreUtils.DeviceMgr.Utility.Win32Api.ReleaseDC(handle, ptrDC);
            }
        }

        #endregion
    }
}
