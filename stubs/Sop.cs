// Stand-in for the SOP platform SDK: user-behaviour reports are logged, and the platform settings
// keep their defaults unless set.
using UnityEngine;

namespace JALVEDOR.Sop
{
    public class SopManager
    {
        public static readonly SopManager instance = new SopManager();

        public void ViewUserBehaviour(string id)
        {
            Debug.Log("SOP user behaviour " + id);
        }
    }

    public class SopGameProperty
    {
        public bool IsShowNotice = true;
    }
}
