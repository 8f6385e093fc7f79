/*
 * One clickable star: Init stores its controller and index, routes Button clicks to StarClicked,
 * and starts the star active.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RateUsSystem
{
  public class RateUsStarHandler : MonoBehaviour
  {
    private int _index;
    private Animator _anim;
    private RateUsSceneController _controller;

    public void Init(RateUsSceneController c, int index)
    {
      _controller = c;
      _index = index;
      _anim = GetComponent<Animator>();
      // Each call adds another listener; the controller's init guard calls Init once per star.
      GetComponent<Button>().onClick.AddListener(() => { ClickStar(); });
      SetActive(true);
    }

    public void SetActive(bool active)
    {
      if (active)
        _anim.SetTrigger("Active");
      else
        _anim.SetTrigger("Inactive");
    }

    void ClickStar()
    {
      _controller.StarClicked(_index);
    }
  }
}
