/*
 * Pool callbacks for deposit and withdraw; the generic form passes an argument on withdraw.
 */
namespace Aurora
{ 
    public interface IPooledObject
    {
        void OnDeposit();
        void OnWithdraw();
    }

    public interface IPooledObject<T>
    {
        void OnDeposit();
        void OnWithdraw(T arg); 
    }
}
