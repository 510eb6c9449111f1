/*
 * Holds inspector references to two superpipes and three scene objects; its per-frame Update
 * performs no work.
 */
using UnityEngine;

namespace PipeSystem
{
    public class SuperpipeSample : MonoBehaviour
    {
        public PipeSystem_Superpipe Electrical;
        public PipeSystem_Superpipe LowVoltage;
        public GameObject Chiller;
        public GameObject Conveyor;
        public GameObject Aircon;

        // Update is called once per frame
        void Update()
        {
        }
    }
}
