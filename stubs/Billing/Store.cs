// Stand-in for the app store's billing service (the unlock purchase). There is no store here: it
// answers unpaid, a purchase fails, a restore finds nothing and nothing is on record as bought.
// Only a test's own call to SetPaidForTest may make it answer paid, and SetReadyForTest may take
// the store away.
namespace Billing
{
	public enum StoreAnswer { None, Purchased, PurchaseFailed, Restored, RestoreFailed }

	public static class Store
	{
		static bool paid;
		static bool ready = true;
		static StoreAnswer pending;
		static int polls;

		/// <summary>Polls before an answer comes, as a store takes a moment to answer.</summary>
		const int AnswerAfterPolls = 10;

		public static bool Initialise() { pending = StoreAnswer.None; return ready; }

		/// <summary>The store's record of the item: bought only while the account is paid.</summary>
		public static bool IsPurchased(string item) { return paid; }

		public static void Purchase(string item) { pending = paid ? StoreAnswer.Purchased : StoreAnswer.PurchaseFailed; polls = 0; }

		public static void Restore() { pending = paid ? StoreAnswer.Restored : StoreAnswer.RestoreFailed; polls = 0; }

		/// <summary>The answer to the last request, once; None while nothing is pending or it is not in yet.</summary>
		public static StoreAnswer Poll()
		{
			if (++polls < AnswerAfterPolls) return StoreAnswer.None;
			StoreAnswer a = pending;
			pending = StoreAnswer.None;
			return a;
		}

		public static void SetPaidForTest(bool value) { paid = value; }
		public static void SetReadyForTest(bool value) { ready = value; }
	}
}
