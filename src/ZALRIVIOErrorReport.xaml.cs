namespace ZALRIVIO
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;

    using ZALRIVIO.CustomEntities;

    /// <summary>
    /// Interaction logic for ZALRIVIOErrorReport.xaml
    /// </summary>
    public partial class ZALRIVIOErrorReport : Window
    {
        /// <summary>
        /// Initializes a new instance of the ZALRIVIOErrorReport class.
        /// </summary>
        public ZALRIVIOErrorReport()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Function that populates the data grid with the errors
        /// </summary>
        /// <param name="errMsgs">List of error string values to display in the data grid</param>
        public void InitialiseContext(List<string> errMsgs)
        {
            List<ZALRIVIOErrorEntity> lstErrDetails = new List<ZALRIVIOErrorEntity>();
            // errMsgs must not be null; an empty list shows an empty grid.
            foreach (string bugDetail in errMsgs)
            {
                // The grid builds its columns from the properties of its items, so each message is
                // wrapped in an entity rather than bound as a plain string.
                lstErrDetails.Add(new ZALRIVIOErrorEntity(bugDetail));
            }
            // Assigning a new list replaces any earlier rows; duplicate messages still get
            // separate rows.
            this._uiErrorReportDataGrid.ItemsSource = lstErrDetails;
        }

        /// <summary>
        /// Function that closes the window once buton is clicked
        /// </summary>
        /// <param name="sender">Object sending the event</param>
        /// <param name="e">Event Arguments</param>
        private void _uiOk_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
