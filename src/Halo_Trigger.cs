using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Halo_Trigger : MonoBehaviour
{
    Animator anim;
    public Animation animat;

    // Start is called before the first frame update
    void Start()
    {
        // Both lookups return null when the component is missing; anim is used on every click with
        // no check.
        anim = this.gameObject.GetComponent<Animator>();
        animat = this.gameObject.GetComponent<Animation>();
    }

    // Update is called once per frame
    void Update()
    {

        //Activation (mouse click or other input like triggerbox)
        if (Input.GetMouseButtonDown(0)) {

            // A hide still pending from a right click would switch the renderers off again.
            StopAllCoroutines();

            //ATTENTION!!!
            //Ensure a renderer is switched on
            //Otherwise the entire effect won't be visible because if THIS GameObject is turned off (renderer inside) - the Animation will be off too
           try {  
            Renderer[] children;
            // Includes inactive-free children only, so renderers on disabled child objects are not
            // switched on here.
            children = GetComponentsInChildren<Renderer>();
            foreach (Renderer render in children){
            render.enabled = true;}
            }
            catch{}
            // The trigger fires after the renderers are on, so the first frame of the animation is
            // visible.
            anim.SetTrigger("Active");
        }
        

           
                  
            
 
         //Inversed deactivation (mouse click eg or other input)
         if (Input.GetMouseButtonDown(1)) {
            // Each right click starts another coroutine; rapid clicks queue several hide passes.
            anim.SetTrigger("Active_Inversed");
            

            //. You can simply make it to wait a certain amount of time and after disabling the renderer which contains the effect
            // or use an event at the end of the animation
            //also you can use a anim.GetCurrentAnimatorClipInfo
            StartCoroutine(HideRenderersAfterDelay());
          
            
        }
    }


    /// <summary>
    /// Hides all child renderers after a fixed 0.5 second delay, meant to match the length of the
    /// reverse animation.
    /// </summary>
    IEnumerator HideRenderersAfterDelay()
    {
        // If the reverse clip is longer than 0.5 seconds, its tail is cut off by the hide below.
        yield return new WaitForSeconds(0.5f);
        
        // After we have waited 0.5 seconds the next line will be executed - (at the end of the deactivation anim)
        try {
        Renderer[] children;
        children = GetComponentsInChildren<Renderer>();
        foreach (Renderer render in children){
       render.enabled = false;}
        }
        catch{}
    }
//another option
     void Waiter()
    {
       
        //.. Or just turn off after the end of Animation which lasts apr. 2 second
        //Or use Get Clips Info
        
        this.gameObject.SetActive(false);
       
    }


}

public class ExampleWheelController : MonoBehaviour
{
    public float acceleration;
    public Renderer motionVectorRenderer;

    Rigidbody m_Rigidbody;

    void Start()
    {
        m_Rigidbody = GetComponent<Rigidbody>();
        // Raised limit so the wheel can spin faster than the physics default cap.
        m_Rigidbody.maxAngularVelocity = 100f;
    }

    void Update()
    {
        if (Input.GetKey(KeyCode.UpArrow))
        {
            m_Rigidbody.AddRelativeTorque(new Vector3(-1f * acceleration, 0f, 0f), ForceMode.Acceleration);
        }
        else if (Input.GetKey(KeyCode.DownArrow))
        {
            m_Rigidbody.AddRelativeTorque(new Vector3(1f * acceleration, 0f, 0f), ForceMode.Acceleration);
        }

        // Maps spin to the shader value; e.g. angular x of -20 gives 0.2, and the clamp holds it
        // within ±0.25.
        float val = -m_Rigidbody.angularVelocity.x / 100f;
        if (motionVectorRenderer) {
            motionVectorRenderer.material.SetFloat(Uniforms._MotionAmount, Mathf.Clamp(val, -0.25f, 0.25f));
        }
    }

    private static class Uniforms
    {
        /// <summary>
        /// Looked up once so each frame sets the property by ID rather than by name.
        /// </summary>
        internal static readonly int _MotionAmount = Shader.PropertyToID("_MotionAmount");
    }
}
