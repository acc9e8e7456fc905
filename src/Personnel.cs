/*
 * Maps the Personnel table; the constructor names the table for the base class's SQL, and
 * PersonnelID reads the current row's key as an int.
 */
using System;
using MyGeneration.dOOdads;

namespace TelreRo.TrainingManager.BLL
{
    /// <summary>
    /// Business entity of the Personnel table.
    /// </summary>
    public class Personnel : BusinessEntity
    {
        #region Constructors

        public Personnel()
        {
            this.TableName = "Personnel";
        }

        #endregion

        #region Properties

        public int PersonnelID
        {
            get { return Convert.ToInt32(GetColumn("PersonnelID")); }
        }

        #endregion
    }
}
