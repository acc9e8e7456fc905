/*
 * Maps the PickListValues table so that its rows can be loaded, filtered and inserted through the
 * base entity; the setters write the current row, which AddNew or a filter selects.
 */
using System;
using MyGeneration.dOOdads;

namespace TelreRo.TrainingManager.BLL
{
    /// <summary>
    /// Business entity of the PickListValues table: the values offered by each pick list.
    /// </summary>
    public class PickListValues : BusinessEntity
    {
        #region Constructors

        public PickListValues()
        {
            this.TableName = "PickListValues";
        }

        #endregion

        #region Properties

        public int PickListValueID
        {
            // Convert.ToInt32 narrows the Int64 that SQLite integer columns load as.
            get { return Convert.ToInt32(GetColumn("PickListValueID")); }
        }

        public int PickList_ID
        {
            set { SetColumn("PickList_ID", value); }
        }

        public string DisplayText
        {
            set { SetColumn("DisplayText", value); }
        }

        public string AuditSource
        {
            set { SetColumn("AuditSource", value); }
        }

        #endregion
    }
}
