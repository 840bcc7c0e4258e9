// Stand-in for the Tenjin attribution SDK: prints what it is told.
using UnityEngine;

public static class Tenjin
{
    public static BaseTenjin getInstance(string apiKey)
    {
        Debug.Log("Tenjin: instance for " + apiKey);
        return new BaseTenjin();
    }
}

public class BaseTenjin
{
    public void OptIn() { Debug.Log("Tenjin: opt in"); }
    public void OptOut() { Debug.Log("Tenjin: opt out"); }
    public void Connect() { Debug.Log("Tenjin: connect"); }
}
