/*
 * DataGridView column whose cells come from a CalendarCell template, built with the default format
 * or a given format string. The CellTemplate setter throws InvalidCastException for a template
 * that fails its type check.
 */
namespace jaltelio
{ 
	using System;
	using System.Windows.Forms;


	public class CalendarColumn : DataGridViewColumn
	{
		public CalendarColumn() : base(new CalendarCell())
		{ }

		public CalendarColumn(string frm) : base(new CalendarCell(frm))
		{ }

		public void setValue(string frm)
		{
			this.CellTemplate.Value = frm;
		}

		public override DataGridViewCell CellTemplate
		{
			get
			{
				return base.CellTemplate;
			}
			set
			{
				// Ensure that the cell used for the template is a CalendarCell.
				if (value != null &&
					!value.GetType().IsAssignableFrom(typeof(CalendarCell)))
				{
					throw new InvalidCastException("Must be a CalendarCell");
				}
				base.CellTemplate = value;
			}
		}
	}
}
