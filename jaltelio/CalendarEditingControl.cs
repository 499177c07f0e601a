/*
 * A DateTimePicker that works as a DataGridView cell editor. The grid sets its owner and row
 * index, copies the cell style onto it, asks which keys it handles, and reads the edited date back
 * as text formatted with the cell's format. Each change in the picker marks both the control and
 * the grid's current cell dirty, so the grid knows there is an edit to commit.
 */
namespace jaltelio
{
	using System;
	using System.Windows.Forms;


	/// <summary>
	/// Datuma izvēles lauks, ar kuru CalendarCell šūnas datums tiek labots tabulā
	/// </summary>
	public class CalendarEditingControl : DateTimePicker, IDataGridViewEditingControl
	{
		private DataGridView dataGridView;
		private bool valueChanged = false;
		private int rowIndex;

		public CalendarEditingControl()
		{
			// Short format holds only until ApplyCellStyleToEditingControl switches to the cell's
			// custom format.
			this.Format = DateTimePickerFormat.Short;
		}

		public object EditingControlFormattedValue
		{
			// The date is formatted with the cell style's format string that
			// ApplyCellStyleToEditingControl copied into CustomFormat.
			get { return this.Value.ToString(this.CustomFormat); }
			set
			{
				DateTime dt;
				// A value that is not a string or does not parse as a date is ignored, and the
				// current date stays.
				if (value is string && DateTime.TryParse((string)value, out dt)) this.Value = dt;
			}
		}

		public object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context)
		{
			return EditingControlFormattedValue;
		}

		public void ApplyCellStyleToEditingControl(DataGridViewCellStyle dataGridViewCellStyle)
		{
			this.Font = dataGridViewCellStyle.Font;
			this.CalendarForeColor = dataGridViewCellStyle.ForeColor;
			this.CalendarMonthBackground = dataGridViewCellStyle.BackColor;
			// CustomFormat takes effect only while Format is Custom, which is why the next line
			// sets it.
			this.CustomFormat = dataGridViewCellStyle.Format;
			this.Format = DateTimePickerFormat.Custom;
		}

		public int EditingControlRowIndex
		{
			get { return rowIndex; }
			set { rowIndex = value; }
		}

		public bool EditingControlWantsInputKey(Keys key, bool dataGridViewWantsInputKey)
		{
			// Bultiņas, Home, End, PageUp un PageDown apstrādā pats datuma lauks
			switch (key & Keys.KeyCode)
			{
				case Keys.Left:
				case Keys.Up:
				case Keys.Down:
				case Keys.Right:
				case Keys.Home:
				case Keys.End:
				case Keys.PageDown:
				case Keys.PageUp:
					return true;
				default:
					// Any other key goes to the picker only when the grid itself does not want it.
					return !dataGridViewWantsInputKey;
			}
		}

		public void PrepareEditingControlForEdit(bool selectAll)
		{
		}

		public bool RepositionEditingControlOnValueChange
		{
			// False keeps the editor where it is when the date changes.
			get { return false; }
		}

		public DataGridView EditingControlDataGridView
		{
			get { return dataGridView; }
			set { dataGridView = value; }
		}

		public bool EditingControlValueChanged
		{
			get { return valueChanged; }
			set { valueChanged = value; }
		}

		public Cursor EditingPanelCursor
		{
			get { return base.Cursor; }
		}

		protected override void OnValueChanged(EventArgs eventargs)
		{
			// Paziņo tabulai, ka šūnas vērtība ir mainīta
			valueChanged = true;
			// Without this the grid would not treat the cell as edited and would not commit the
			// new date.
			this.EditingControlDataGridView.NotifyCurrentCellDirty(true);
			base.OnValueChanged(eventargs);
		}
	}
}
