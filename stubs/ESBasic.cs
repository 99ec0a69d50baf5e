// Stand-in for the ESBasic library (not served by any registry): the generic callback delegates.
namespace ESBasic
{
    public delegate void CbGeneric<T>(T obj);
    public delegate void CbGeneric<T1, T2, T3>(T1 obj1, T2 obj2, T3 obj3);
}
