namespace TelreRo.TrainingManager.BLL
{
    /// <summary>
    /// Describes the source column of one imported field.
    /// </summary>
    public struct SourceFieldInfo
    {
        /// <summary>Column of the csv file, counted from 0.</summary>
        public int FieldNumber;
    }
}
