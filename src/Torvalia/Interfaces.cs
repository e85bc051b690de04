/*
 * Pool callbacks; IPoolable is marked obsolete in favour of IPoolEvent, which has a deposit and
 * withdraw pair.
 */
using System;

namespace Torvalia
{
	[Obsolete("IPoolable is deprecated. Please use IPoolEvent.")]
	public interface IPoolable
    {
        void Recycle(); 
    }

    public interface IPoolEvent
	{
		void OnDeposit();
		void OnWithdraw();
	}
}
