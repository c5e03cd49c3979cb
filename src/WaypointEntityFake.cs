/*
 * Synthetic neighbour placed 5 units ahead of or behind an entity along its forward. It takes that
 * entity's id and one more or one less distance, and links one way back to it so segments can be
 * built at the graph's ends.
 */
using System.Collections.Generic;

public class WaypointEntityFake : WaypointEntity
{
    public WaypointEntityFake(WaypointEntity original, bool asNext)
    {
        id = original.id;
        previous = new List<WaypointEntity>();
        next = new List<WaypointEntity>();
        transformContainer = new TransformContainer(original.transformContainer);
        if (asNext)
        {
            distance = original.distance + 1f;
            transformContainer.position += transformContainer.forward * 5f;
            AddPrevious(original);
        }
        else
        {
            distance = original.distance - 1f;
            transformContainer.position -= transformContainer.forward * 5f;
            AddNext(original);
        }
    }
}
