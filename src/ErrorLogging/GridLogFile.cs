/*
 * Extends the append-only log file with two tab-separated formats: a timestamped row of short
 * values, and a dump of a grid's header and cell text. Each line goes through the base Write,
 * which opens the file on first use and flushes after every call.
 */
using System;
using System.Linq;
using System.Text;
using Logging;
using System.Windows.Forms;
using System.Runtime.CompilerServices;

namespace ErrorLogging
{
    internal class GridLogFile : Logging.LogFile
    {
        [MethodImpl(MethodImplOptions.NoInlining)] //禁止内联
        public GridLogFile(string dir, string filename) : base(dir, filename)
        {
            Console.WriteLine();
        }
        [MethodImpl(MethodImplOptions.NoInlining)] //禁止内联
        public void WriteShortArray(short[] array)
        {
            StringBuilder sb = new StringBuilder();
            string str;
            DateTime timeNow = DateTime.Now;
            // DateTime.Now is already local, so ToLocalTime leaves it unchanged. The stamp joins
            // year-month-day, hour-minute-second and milliseconds with hyphens.
            timeNow = timeNow.ToLocalTime();
            str = timeNow.ToString("yyyyMMdd-HHmmss-fff");
            sb.Append(str).Append("\t");
            // Example: {5, -2} writes the stamp, a tab, 5, a tab, -2, a tab and a newline.
            foreach (short value in array)
            {
                sb.Append(value).Append("\t");
            }
            sb.Append("\n");
            Write(sb.ToString());
        }
        [MethodImpl(MethodImplOptions.NoInlining)] //禁止内联
        public void WriteDataGridView(DataGridView dataGridView)
        {
            int num_rows = dataGridView.Rows.Count;
            int num_cols = dataGridView.Columns.Count;
            //字符串构造器，作用减少字符串创建
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            //创建表单
            for (int i = 1; i < num_cols; i++)
            {
                // Column 0 is skipped in the header and in every row, so output starts at the
                // second column.
                builder.Append(dataGridView.Columns[i].HeaderText).Append("\t");
            }
            builder.Append("\n");
            // The header line is written before any row, and each row is then written and flushed
            // on its own.
            Write(builder.ToString());
            //处理单元格
            for (int i = 0; i < num_rows; i++)
            {
                builder.Clear();
                for (int j = 1; j < num_cols; j++)
                {
                    // A cell with a null Value, such as one in the blank new-entry row, is written
                    // empty.
                    builder.Append(Convert.ToString(dataGridView.Rows[i].Cells[j].Value)).Append("\t");
                }
                builder.Append("\n");
                Write(builder.ToString());
            }
        }
    }
}
