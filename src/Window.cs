/*
 * Stacks modal windows with scale animations. Show pushes the current window onto a stack shared
 * by all windows and hides it, or hides the scene's black rect when no window is open, then scales
 * this one in. Close scales it out, then pops and shows the previous window. Escape closes the
 * active window once its show animation has finished. A second class renames the game window
 * through Win32.
 */
using Belmera.Utils.Singleton;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class Window : MonoBehaviour
{
    [SerializeField] protected GameObject _window;

    private static Stack<Window> _windowsStack;
    public static Window CurrentWindow;

    public virtual void Show()
    {
        if (CurrentWindow != null)
        {
            if (_windowsStack == null)
            {
                _windowsStack = new Stack<Window>();
            }
            _windowsStack.Push(CurrentWindow);

            // Hiding with false leaves CurrentWindow and the stack alone, because this window is
            // about to take its place.
            CurrentWindow.AnimatedHide(false);
        }
        else
        {
            SceneSingleton<BlackRect>.Instance.Hide();

        }
        CurrentWindow = this;

        AnimatedShow();
    }

    private void OnDestroy()
    {
        if(_windowsStack != null)
            _windowsStack.Clear();
        // Destroying any window empties the shared stack and clears the current window.
        CurrentWindow = null;
    }

    public virtual void Close()
    {
        AnimatedHide(true);
    }

    private bool _animationComplete;
    private void AnimatedShow()
    {
        // Escape is ignored until the 0.1 second scale-in ends and its callback sets this flag.
        _animationComplete = false;
        _window.SetActive(true);

        var sequence = DOTween.Sequence();

        _window.transform.localScale = Vector3.zero;
        sequence.Append(_window.transform.DOScale(1, 0.1f));
        sequence.AppendCallback(() => { _animationComplete = true; });

        sequence.Play();
    }

    private void AnimatedHide(bool nextFromStack)
    {
        var sequence = DOTween.Sequence();

        sequence.Append(_window.transform.DOScale(0, 0.1f));
        sequence.AppendCallback(() =>
        {
            _window.SetActive(false);
            if(!nextFromStack)
                return;

            // CurrentWindow is cleared first, so with an empty stack no window stays current.
            CurrentWindow = null;
            if (_windowsStack != null && _windowsStack.Count > 0)
            {
                CurrentWindow = _windowsStack.Pop();
                CurrentWindow.AnimatedShow();
            }
        });

        sequence.Play();
    }

    protected void Update()
    {
        if (_window.activeInHierarchy && _animationComplete && Input.GetKeyUp(KeyCode.Escape))
        {
            Close();
        }
    }

}


public class WindowsSetTitle
{
    [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SetWindowTextW", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
    public static extern bool SetWindowTextW(System.IntPtr hwnd, System.String lpString);

    [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "FindWindow")]
    public static extern System.IntPtr FindWindow(System.String className, System.String windowName);

    public static void SetWindowTitle(string title)
    {
        // находим хендл окна     
        var uHandle = FindWindow(null, Application.productName);

        // устанавливаем имя для окна 
        SetWindowTextW(uHandle, title);
    }
}
