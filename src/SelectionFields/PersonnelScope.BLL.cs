namespace TelreRo.TrainingManager.BLL.SelectionFields
{
	/// <summary> Personnel filter options.
	/// </summary>
	public enum PersonnelScope
	{
		/// <summary>
		/// Each value pairs a role filter with an active-only variant; Active equals All plus
		/// three.
		/// </summary>
		All = 0,
		AllSupervisors = 1,
		AllTrainers = 2,
		Active = 3,
		ActiveSupervisors = 4,
		ActiveTrainers = 5
    }
}
