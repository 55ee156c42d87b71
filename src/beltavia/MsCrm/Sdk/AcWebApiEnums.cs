using System;

namespace beltavia.MsCrm.Sdk {

	/// <summary>
	/// Data format of the address processed in Web API.
	/// </summary>
	public enum AcWebApiSourceDataFormat
	{
		Xml
	}

	/// <summary>
	/// When Web API shows the interactive dialog: never, always, or per result status.
	/// </summary>
	[Flags]
	public enum AcWebApiDialogOptions
	{
		DoNotShow = 0,
		ShowOnAutocorrect = 1,
		ShowOnCorrect = 2,
		ShowOnUncorrect = 4,
		ShowAlways = ShowOnAutocorrect | ShowOnCorrect | ShowOnUncorrect
	}
}
