/*
 * Pushes a 2D rigidbody sideways with the device tilt, and puts it back where it started when it
 * enters a trigger tagged VelroRoReset.
 */
using UnityEngine;

public class VelroRo : MonoBehaviour
{ 
    Vector3 initialPos;
    Vector3 initialAngle;
    Rigidbody2D rb;
    bool initDone;

    // Use this for initialization
    void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        initialPos = transform.position;
        initialAngle = transform.eulerAngles;
        initDone = true;
    }

	void OnTriggerEnter2D (Collider2D collider)
    {
        if (collider.tag == "VelroRoReset")
        {
            reset();
        }
        
    }

    public void reset()
    {
        // The restored pose is recorded in Start, so calls made before Start do nothing.
        if (initDone)
        {
            transform.position = initialPos;
            transform.eulerAngles = initialAngle;
            rb.velocity = Vector2.zero;
            rb.angularVelocity = 0;
        }
    }

    void FixedUpdate()
    {
        rb.AddForce(new Vector2(Input.acceleration.x * 30, 0));
    }
}
