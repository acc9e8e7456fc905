namespace TelreRo.TrainingManager.BLL
{
    /// <summary>
    /// Describes the destination column of one imported field.
    /// </summary>
    public struct DestinationFieldInfo
    {
        /// <summary>Column written for plain fields.</summary>
        public string FieldName;
        /// <summary>Label that the field is known by in the file format definition.</summary>
        public string FieldLabel;
        /// <summary>A type name such as "System.String", or "PickList", "Lookup", "Supervisor", "Trainer", "JobRoleSummary".</summary>
        public string FieldType;
        public int MaxFieldLength;
        /// <summary>Pick list of a "PickList" field.</summary>
        public int PickListID;
        /// <summary>Column written for "PickList", "Lookup" and "Supervisor" fields.</summary>
        public string ForeignKey;
        /// <summary>Table, display field and value field that a "Lookup" field is found in.</summary>
        public string SourceTable;
        public string SourceDisplayField;
        public string SourceValueField;
    }
}
