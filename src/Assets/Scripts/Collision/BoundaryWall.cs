/*
 * Keeps a static physics wall a fixed distance behind a target on the x axis, never letting it
 * move back. The wall also keeps to the target's height. It mirrors the Unity transform into a
 * Farseer body created in Start, and that body is removed from the physics world when the object
 * is destroyed.
 */
using UnityEngine;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Collision.Shapes;

public class BoundaryWall : MonoBehaviour
{
    public float xOffset = -20f;

    public Transform Target
    {
        set
        {
            target = value;
            // Assigning a target places the wall immediately, still only forward.
            SetPositionX(Mathf.Max(transform.position.x, target.position.x + xOffset));
        }
    }

    public Transform target;
    private FSBody body;

    private void Start()
    {
        body = new FSBody(FSWorldComponent.PhysicsWorld);
        body.BodyType = FarseerPhysics.Dynamics.BodyType.Static;

        PolygonShape shape = new PolygonShape(5f);
        shape.Density = 1f;
        // SetAsBox takes half extents, giving a 4 by 40 unit box.
        shape.SetAsBox(2, 20);
        body.CreateFixture(shape);
    }

    // Update is called once per frame
    void Update()
    {
        if (target == null)
        {
            return;
        }

        float x = target.position.x + xOffset;
        // Mathf.Max makes the wall ratchet forward: if the target backs up, the wall holds its x.
        float newX = Mathf.Max(transform.position.x, x);
        SetPositionX(newX);
    }

    protected void OnDestroy()
    {
        FSWorldComponent.PhysicsWorld.RemoveBody(body);
    }

    /// <summary>
    /// Requires target to be set, since y is read from it.
    /// </summary>
    public void SetPositionX(float x)
    {
        float y = target.position.y;

        transform.position = new Vector3(x, y, 0);

        // Before Start runs there is no body, so only the transform moves.
        if (body != null)
        {
            body.Position = new Microsoft.Xna.Framework.FVector2(x, y);
        }
    }
}
