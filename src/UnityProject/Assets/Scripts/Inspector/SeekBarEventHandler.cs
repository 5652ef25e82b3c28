/*
 * Polls the mouse each frame to report when a left-button press starts on the seek-bar slider and
 * when that press ends. A press raycasts through the current EventSystem and fires
 * OnSeekbarPressed if any hit is the slider container or one of its children. The next release
 * anywhere on screen fires OnSeekbarReleased, and isClicked ensures a release is reported only
 * after a reported press.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class SeekbarEventHandler : MonoBehaviour {
    
    [SerializeField]
    private GameObject sliderContainer = null;

    public VideoSeekbarEvent OnSeekbarPressed = () => {};
    public VideoSeekbarEvent OnSeekbarReleased = () => {};

    public delegate void VideoSeekbarEvent();

    void Start() {
        
    }

    private bool isClicked = false;
    void Update() {
        
        // The release is checked before the press, so a release and a new press in the same frame
        // are handled in that order.
        if( Input.GetMouseButtonUp(0) ) {
            if(isClicked) {
                OnSeekbarReleased();
                isClicked = false;
            }
        }
        
        if( Input.GetMouseButtonDown(0) ) { 

            List<RaycastResult> raycastResults = new List<RaycastResult>();
            PointerEventData eventData = new PointerEventData(EventSystem.current);
            eventData.position = Input.mousePosition;
            EventSystem.current.RaycastAll(eventData, raycastResults);

            foreach( var result in raycastResults ) {
                
                if( isSliderObject( result.gameObject ) ) {
                    OnSeekbarPressed();
                    isClicked = true;
                    // Returns on the first matching hit so one press fires the event once, even
                    // when several slider parts lie under the pointer.
                    return;
                }
                
            }
        }
    }

    private bool isSliderObject( GameObject obj ) {

        if( sliderContainer == obj ) return true;
        
        // Children are matched through their MonoBehaviour components, so a child object carrying
        // none is not recognised, and inactive children are skipped.
        foreach( var component in sliderContainer.GetComponentsInChildren<MonoBehaviour>() ) {
            if( component.gameObject == obj ) return true;
        }

        return false;

    }
    
}
