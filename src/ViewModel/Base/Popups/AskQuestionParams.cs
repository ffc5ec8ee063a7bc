using System.Collections.Generic;

namespace Assets.ViewModel.Base.Popups
{
	/// <summary>
	/// A question put to the player in the question popups (AuthQuestionContext,
	/// AccountSelectionContext): its text or account-choice header and the options to answer with.
	/// </summary>
	public class AskQuestionParams
	{
		public QuesionOptionText TextData;
		public AskQuestionSelectAccount SelectAccountData;
		public List<QuestionOption> Options;
	}

	public class AskQuestionSelectAccount
	{
		public int ClusterId;
		public string Title;
		public string Description;
	}

	/// <summary>
	/// One answer: a plain text button, or an account to choose. OptionId tells the caller's own
	/// options apart (e.g. cancel).
	/// </summary>
	public class QuestionOption
	{
		public int OptionId;
		public QuesionOptionText TextData;
		public QuestionOptionSelectAccount SelectAccountData;
	}

	public class QuesionOptionText
	{
		public string Text;
	}

	public class QuestionOptionSelectAccount
	{
		public long UserId;
		public bool GlobalAccount;
		public bool FacebookAccount;
		public bool ViberAccount;
	}
}
