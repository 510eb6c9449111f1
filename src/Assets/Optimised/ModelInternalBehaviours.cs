using UnityEngine;

// Behaviours a loaded model carries inside itself: responses built into the model's parts that read the
// model's own properties. Apply registers those properties with the InteractionSystem so the responses bind.
public class ModelInternalBehaviours
{
    public object Builder;      // The builder that loaded the model (OptimisedEnvBuild, TrainingEnvBuild or none)

    public ModelInternalBehaviours(object Builder)
    {
        this.Builder = Builder;
    }

    public void Apply(GameObject G)
    {
        if (G == null || InteractionSystem.ISys == null)
            return;
        InteractionSystem.ISys.UpdateListUnder(G);
    }
}
