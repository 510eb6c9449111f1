/*
 * Draws one button per entry in Pipes and keeps one of those objects, with all its descendants,
 * switched on. Begin turns on the first, a click switches the current one off and the chosen one
 * on, and End or Escaped switches it off and disables the component so OnGUI stops drawing.
 */
using UnityEngine;

namespace PipeSystem
{
    public class ChoosePipe : MonoBehaviour
    {
        public GameObject[] Pipes;
        GameObject SelectedPipe;

        /// <summary>
        /// Pipes must hold at least one entry.
        /// </summary>
        public void Begin()
        {
            SelectedPipe = Pipes[0];
            Activate(SelectedPipe, true);
        }

        public void End()
        {
            Activate(SelectedPipe, false);
            this.enabled = false;
        }

        void Activate(GameObject G, bool Mode)
        {
            G.active = Mode;
            for (int i = 0; i < G.transform.childCount; i++)
            {
                Activate(G.transform.GetChild(i).gameObject, Mode);
            }
        }

        void OnGUI()
        {
            if (Pipes != null && Pipes.Length > 0)
            {
                // Stacks buttons 25 apart so the last ends 15 above the bottom; e.g. 4 pipes on a
                // 600-high screen put buttons at 490, 515, 540 and 565.
                float Y = Screen.height - 10 - (Pipes.Length * 25);
                for (int i = 0; i < Pipes.Length; i++)
                {
                    if (GUI.Button(new Rect(Screen.width - 200, Y, 190, 20), Pipes[i].name))
                    {
                        if (Pipes[i] != SelectedPipe)
                        {
                            Activate(SelectedPipe, false);
                            SelectedPipe = Pipes[i];
                            Activate(SelectedPipe, true);
                        }
                    }
                    Y += 25;
                }
            }
        }

        public void Escaped()
        {
            End();
        }

    }
}
