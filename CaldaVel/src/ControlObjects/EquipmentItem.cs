namespace CaldaVel.ControlObjects
{
	/// <summary>
	/// One entry of the home page list: the step's title and its position as text.
	/// </summary>
	public class EquipmentItem
	{
		public string Name { get; set; }

		public string CampaignName { get; set; }
	}
}
