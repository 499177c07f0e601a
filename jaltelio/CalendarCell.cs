namespace jaltelio
{
	using System;
	using System.Windows.Forms;


	/// <summary>
	/// DataGridView cell holding a DateTime, edited through CalendarEditingControl.
	/// </summary>
	public class CalendarCell : DataGridViewTextBoxCell
	{
		public CalendarCell()
		{
			// Default display: four-digit year, two-digit month and two-digit day, separated by
			// dots.
			this.Style.Format = "yyyy.MM.dd";
		}
		public CalendarCell(string frm)
		{
			this.Style.Format = frm;
		}
		
		public override void InitializeEditingControl(int rowIndex , object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
		{
			// A formatted value shorter than four characters counts as empty and is replaced with
			// today's date.
			if (initialFormattedValue.ToString().Length<4) initialFormattedValue = DateTime.Now.ToShortDateString();
		    // Set the value of the editing control to the current cell value.
		    base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
		    CalendarEditingControl ctl =  this.DataGridView.EditingControl as CalendarEditingControl;
		    
		    // The picker takes the cell value only when its text is longer than four characters.
		    // The cast requires a DateTime.
		    if (Convert.ToString(this.Value).Length > 4) ctl.Value = (DateTime)this.Value;
		}

		public override Type EditType
		{
			get
			{
				return typeof(CalendarEditingControl);
			}
		}
		public override Type ValueType
		{
			get
			{
				// Return the type of the value that CalendarCell contains.
				return typeof(DateTime);
			}
		}
		public override object DefaultNewRowValue
		{
			get
			{
				// Use the current date and time as the default value.
				return DateTime.Now;
			}
		}
	}
}
