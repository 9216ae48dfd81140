// Stand-in for Unity IAP: every purchase fails and no price is known unless a test says otherwise.
using System;

namespace UnityEngine.Purchasing
{
    public static class Store
    {
        public static bool TestPaid;
        public static string TestPrice;

        // null = the price is unknown.
        public static string GetPrice(string productId)
        {
            return TestPrice;
        }

        public static void Purchase(string productId, Action<string> onPurchase, Action<string> onFailed)
        {
            var answer = TestPaid ? onPurchase : onFailed;
            if (answer != null)
            {
                answer(productId);
            }
        }
    }
}
