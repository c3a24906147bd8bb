/*
 * Uses reflection to turn on the non-public DoubleBuffered property of a control and of all its
 * descendants. SetDoubleBuffer handles the root and then calls TraverseControls. TraverseControls
 * prints each child's name and recurses into the child before setting the child itself.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

namespace Utils
{
    /// <summary>
    /// 双缓冲类
    /// </summary>
    public class DoubleBufferHelper
    {
        public static void TraverseControls(Control parent)
        {
            foreach (Control control in parent.Controls)
            {
                Console.WriteLine(control.Name);
                if (control.HasChildren)
                {
                    TraverseControls(control);
                }
                                
                // DoubleBuffered is protected on Control, so it can only be reached through
                // reflection.
                control.GetType().GetProperty("DoubleBuffered", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(control, true, null);
                
            }
        }

        public static void SetDoubleBuffer(Control parent)
        {
            parent.GetType().GetProperty("DoubleBuffered", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(parent, true, null);
            TraverseControls(parent);
        }
    }
}
