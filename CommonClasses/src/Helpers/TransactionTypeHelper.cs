/*
 * Maps a byte code to its TransactionType member, returning undefined for any code that no member
 * has.
 */
using System;

namespace CommonClasses.Helpers
{
    public class TransactionTypeHelper
    {
        public static TransactionType GetTransactionType(byte codeTxnType)
        {
            if (!Enum.IsDefined(typeof(TransactionType), codeTxnType))
            {
                return TransactionType.undefined; 
            }
                
            return (TransactionType)Enum.ToObject(typeof(TransactionType), codeTxnType);
        }
    }
}
