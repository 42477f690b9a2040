/*
 * Moves a Rigidbody or Rigidbody2D along a list of path points at a set speed, driving it with
 * MovePosition and MoveRotation from FixedUpdate. Start turns the inspector points into world
 * space and puts the body on the first one. Each fixed step then heads for the next point, steers
 * back toward the nearest path segment once it has drifted more than 0.5 units, and advances on
 * arrival or after being stuck. UpdateLockedComponents freezes the axes the current segment does
 * not use, and the collision handlers shift touching bodies by the platform's latest movement so
 * they ride along.
 */
using System;
using UnityEngine;

public class PlatformController : MonoBehaviourExt {

    Vector3 lastVelocity = Vector3.zero;
    Vector3 lastPosition = Vector3.zero;
    
    /// <summary>
    /// Seconds in a row without progress toward the finish point; once past 0.25 the platform skips
    /// on to the next point.
    /// </summary>
    float blockedTime = 0.0f;

    /// <summary>
    /// closestDist is the nearest the platform has come to the current finish point on this
    /// segment; lastClosestDist is the last value that counted as progress. NextPoint resets both
    /// to float.MaxValue.
    /// </summary>
    float lastClosestDist = float.MaxValue;
    float closestDist = float.MaxValue;

    /// <summary>
    /// FixedUpdate does nothing until Time.fixedTime passes this value.
    /// </summary>
    float stopTime = 0;

    public bool EditPath = false;
    public float Speed = 10;
    public bool IsRunning = true;
    public bool Loop = true;

    /// <summary>
    /// Index of the point the current segment starts from. NextPoint only increments it, so readers
    /// wrap it with % PathPoints.Length.
    /// </summary>
    int basePointIdx = 0;

    public PathPoint[] PathPoints = new PathPoint[] { new PathPoint(), new PathPoint() };
    
    /// <summary>
    /// World space copy of PathPoints built in Start; positions are transformed, while Euler
    /// rotations are copied as they are.
    /// </summary>
    PathPoint[] wsPathPoints;       // World Space

    protected Transform baseTransform = null;
    protected Rigidbody baseBody = null;
    protected Rigidbody2D baseBody2D = null;

    void Start() {
        // Convert the path from local to world space
        baseTransform = GetComponent<Transform>();
        baseBody = GetComponent<Rigidbody>();
        baseBody2D = GetComponent<Rigidbody2D>();

        // Points are transformed before the object is moved below, so the path is relative to
        // where the object sits at start; moving it first would shift the whole path.
        wsPathPoints = new PathPoint[PathPoints.Length];
        for ( int idx = 0; idx < wsPathPoints.Length; ++idx ) {
            wsPathPoints[idx] = new PathPoint();
            wsPathPoints[idx].Position = baseTransform.TransformPoint( PathPoints[idx].Position );
            wsPathPoints[idx].Rotation = PathPoints[idx].Rotation;
        }

        baseTransform.position = wsPathPoints[basePointIdx].Position;
        baseTransform.localRotation = Quaternion.Euler( wsPathPoints[basePointIdx].Rotation );

        UpdateLockedComponents();
    }

    void NextPoint() {
        blockedTime = 0;

        lastVelocity = Vector3.zero;

        lastClosestDist = closestDist = float.MaxValue;
        // No wrap here; every reader applies the modulo.
        ++basePointIdx;

        UpdateLockedComponents();
    }

    public void SetIsRunning( bool value ) {
        IsRunning = value;
    }

    void FixedUpdate() {
        if ( !IsRunning || Time.fixedTime <= stopTime ) {
            return;
        }

        if ( ( basePointIdx + 1 ) >= PathPoints.Length && !Loop ) {
            return;
        }

        // The step counts as blocked unless closestDist fell more than 0.05 below lastClosestDist.
        // At Speed 10 and a 0.02 s step the platform gains 0.2 per step and resets the timer; 3.0
        // against 2.97 would accumulate. closestDist still holds the previous step's value here.
        if ( lastClosestDist <= ( closestDist + 0.05f ) ) {
            blockedTime += Time.fixedDeltaTime;
        } else {
            lastClosestDist = closestDist;
            blockedTime = 0;
        }

        if ( blockedTime > 0.25f ) {
            NextPoint();
        }

        Vector3 platformWSPos = Vector3.zero;
        Vector3 desireWSPos = Vector3.zero;

        // Velocity is zeroed so only MovePosition moves the body; when both components exist the
        // 3D body is used.
        if ( baseBody != null ) {
            platformWSPos = desireWSPos = baseBody.position;
            baseBody.velocity = Vector3.zero;
        } else if ( baseBody2D != null ) {
            platformWSPos = desireWSPos = (Vector3) baseBody2D.position;
            baseBody2D.velocity = Vector3.zero;
        }

        // Start-of-step position, which the collision handlers subtract to get the platform's
        // displacement.
        lastPosition = platformWSPos;

        // With 3 points and basePointIdx 2 this wraps to point 0, closing the loop.
        PathPoint finishPoint = wsPathPoints[( basePointIdx + 1 ) % PathPoints.Length];

        Vector3 distVector = finishPoint.Position - platformWSPos;
        float distMagnitude = distVector.magnitude;

        closestDist = Mathf.Min( closestDist, distMagnitude );

        Vector3 closestWSPointOnPath;
        Quaternion pathRotation;
        float distFromPath;

        GetClosestWSPointOnPath( platformWSPos, out closestWSPointOnPath, out pathRotation, out distFromPath );

        // If we have drifted significantly from the path, move back towards it
        if ( distFromPath > 0.5f ) {

            distVector = closestWSPointOnPath - platformWSPos;
            distMagnitude = distVector.magnitude;

            // A step of Speed * fixedDeltaTime straight toward the nearest path point; rotation is
            // not changed on this branch.
            lastVelocity = distVector * ( Speed / distMagnitude ) * Time.fixedDeltaTime;
            desireWSPos = platformWSPos + lastVelocity;

            lastVelocity = Vector3.zero;

        // otherwise just attempt to go to our finish point
        } else {
            distVector = finishPoint.Position - platformWSPos;
            distMagnitude = distVector.magnitude;

            // If the finish is closer than one step, moveDist shrinks to that distance and the
            // body lands on the point.
            float moveDist = Mathf.Min( Speed * Time.fixedDeltaTime, distMagnitude );
            lastVelocity = distVector * ( moveDist / distMagnitude );

            // If we have some path motion to move and we have a valid distance to move 
            if ( moveDist > 0 && distMagnitude >= moveDist ) {

                if ( baseBody != null ) {

                    // Facing comes from the nearest path point, lerped between its segment's end
                    // rotations; the 2D body takes only the Z Euler angle.
                    baseBody.MoveRotation( pathRotation );
                    desireWSPos = platformWSPos + lastVelocity;

                } else if ( baseBody2D != null ) {

                    baseBody2D.MoveRotation( pathRotation.eulerAngles.z );
                    desireWSPos = platformWSPos + lastVelocity;

                }
            } else {

                desireWSPos = finishPoint.Position;
                NextPoint();
            }
        }

        if ( baseBody != null ) {
            baseBody.MovePosition( desireWSPos );
        }

        if ( baseBody2D!= null ) {
            baseBody2D.MovePosition( desireWSPos );
        }
    }

    /// <summary>
    /// Freezes each position axis and Euler axis that does not change between the current segment's
    /// two points. Example: a segment from (0,0,0) to (5,0,0) freezes position Y and Z, plus all
    /// three rotations if both points' rotations are equal.
    /// </summary>
    void UpdateLockedComponents() {
        // Update locking constraint
        PathPoint p0 = wsPathPoints[basePointIdx % PathPoints.Length];
        PathPoint p1 = wsPathPoints[( basePointIdx + 1 ) % PathPoints.Length];

        // Set Rigidbody locked components
        if ( baseBody != null ) {

            // Cleared first so freezes from the previous segment do not carry over.
            baseBody.constraints = RigidbodyConstraints.None;

            Vector3 d = p1.Position - p0.Position;
            if ( d.x == 0 ) {
                baseBody.constraints |= RigidbodyConstraints.FreezePositionX;
            }

            if ( d.y == 0 ) {
                baseBody.constraints |= RigidbodyConstraints.FreezePositionY;
            }

            if ( d.z == 0 ) {
                baseBody.constraints |= RigidbodyConstraints.FreezePositionZ;
            }

            Vector3 e = p1.Rotation - p0.Rotation;
            if ( e.x == 0 ) {
                baseBody.constraints |= RigidbodyConstraints.FreezeRotationX;
            }

            if ( e.y == 0 ) {
                baseBody.constraints |= RigidbodyConstraints.FreezeRotationY;
            }

            if ( e.z == 0 ) {
                baseBody.constraints |= RigidbodyConstraints.FreezeRotationZ;
            }
        }

        // Set RigidBody2D locked components
        if ( baseBody2D != null ) {
            // A 2D body can only freeze rotation as a whole, so it is frozen only when all three
            // Euler components match.
            Vector3 e = p1.Rotation - p0.Rotation;
            baseBody2D.freezeRotation = ( e.x == 0 && e.y == 0 && e.z == 0 );
        }
    }

    /// <summary>
    /// Latches after the first report so the error is logged once per platform.
    /// </summary>
    bool hitWorld = false;
    /// <summary>
    /// Enter reuses the stay logic so a body is carried on its first contact frame too.
    /// </summary>
    protected virtual void OnCollisionEnter( Collision collision ) {
        OnCollisionStay( collision );
    }
    
    /// <summary>
    /// Logs once when the other object has no Rigidbody on its GameObject. Then, for the first
    /// contact whose normal is within about 25 degrees of straight down (dot with up below -0.9),
    /// moves the other body by the platform's displacement since lastPosition.
    /// </summary>
    protected virtual void OnCollisionStay( Collision collision ) {

        if ( !hitWorld && collision.gameObject.GetComponent<Rigidbody>() == null ) {
            hitWorld = true;
            Debug.LogError( "Platform collided with what appears to be world geometry. Please alter the platform path." );
        }

        Vector3 platformMove = baseBody.position - lastPosition;

        foreach ( ContactPoint contact in collision.contacts ) {
            float dot = Vector3.Dot( Vector3.up, contact.normal );
            if ( dot < -0.9f ) {
                Rigidbody object_rb = collision.collider.attachedRigidbody;
                if ( object_rb != null ) {
                    object_rb.MovePosition( object_rb.position + platformMove );
                }
                
                // Stops at the first qualifying contact so a body is moved at most once per call.
                break;
            }
        }
    }

    protected virtual void OnCollisionEnter2D( Collision2D collision ) {
        OnCollisionStay2D( collision );
    }

    /// <summary>
    /// Same steps as the 3D handler, with Rigidbody2D and 2D contact normals.
    /// </summary>
    protected virtual void OnCollisionStay2D( Collision2D collision ) {
        if ( !hitWorld && collision.gameObject.GetComponent<Rigidbody2D>() == null ) {
            hitWorld = true;
            Debug.LogError( "Platform collided with what appears to be world geometry. Please alter the platform path." );
        }

        Vector3 platformMove = (Vector3) baseBody2D.position - lastPosition;

        foreach ( ContactPoint2D contact in collision.contacts ) {
            float dot = Vector2.Dot( Vector2.up, contact.normal );
            if ( dot < -0.9f ) {
                Rigidbody2D object_rb = collision.collider.attachedRigidbody;
                if ( object_rb != null ) {
                    object_rb.MovePosition( object_rb.position + (Vector2) platformMove );
                }
                
                break;
            }
        }
    }

    /// <summary>
    /// Projects currentWSPos onto each segment and keeps the nearest. Per segment t = dot(p, v) /
    /// |v|^2 clamped to [0, 1]; from (0,0,0) to (10,0,0) with position (4,3,0), t = 40 / 100 = 0.4,
    /// the point is (4,0,0) and the distance 3. Returns t of the chosen segment.
    /// </summary>
    float GetClosestWSPointOnPath( Vector3 currentWSPos, out Vector3 wsPoint, out Quaternion wsDir, out float pathDist ) {

        Vector3 closestWSPointOnPath = currentWSPos;
        Quaternion pathDir = Quaternion.identity;
        float dist = float.MaxValue;
        float delta = 0;
        // With Loop the closing segment from the last point back to the first is searched too.
        for ( int idx = 1; idx < wsPathPoints.Length + ( Loop ? 1 : 0 ); ++idx ) {
            Vector3 lhs = wsPathPoints[idx - 1].Position;

            Vector3 p = currentWSPos - lhs;
            Vector3 v = wsPathPoints[idx % wsPathPoints.Length].Position - lhs;

            float t = Vector3.Dot( p, v ) / v.sqrMagnitude;
            t = Mathf.Clamp( t, 0.0f, 1.0f );

            p = lhs + v * t;

            float newDist = Vector3.Distance( p, currentWSPos );
            // Strict comparison keeps the earlier segment on a tie.
            if ( newDist < dist ) {
                dist = newDist;
                pathDir = Quaternion.Lerp( Quaternion.Euler( wsPathPoints[idx-1].Rotation ), Quaternion.Euler( wsPathPoints[idx % wsPathPoints.Length].Rotation ), t );
                closestWSPointOnPath = p;
                delta = t;
            }
        }

        wsPoint = closestWSPointOnPath;
        wsDir = pathDir;
        pathDist = dist;

        return delta;
    }

}
