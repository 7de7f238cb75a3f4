internal partial class Module1
{
	/// <summary>
	/// The module's start: runs the staged start when the module loads. The start's message text
	/// lives only as long as the start.
	/// </summary>
	unsafe static Module1()
	{
		CrtImplementationDetails.LanguageSupport languageSupport;
		ConstructLanguageSupport(&languageSupport);
		try
		{
			InitializeLanguageSupport(&languageSupport);
		}
		finally
		{
			DestructLanguageSupport(&languageSupport);
		}
	}
}
