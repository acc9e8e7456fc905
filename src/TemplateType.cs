namespace TelreRo.TrainingManager.BLL
{
  /// <summary> Training template types.
  /// </summary>
  public enum TemplateType
  {
    /// <summary>
    /// Values start at 3 and are explicit, so keep existing numbers when adding members.
    /// </summary>
    JobRole = 3,
    Individual = 4,
    GroupLegacy = 5,
    GroupOnly = 6,
    GroupWithSubGroups = 7
  }
}
