// Stand-in for Prime31's Etcetera plug-in (EtceteraBinding): records the web pages, review prompts
// and mails the game asks for in EtceteraStandIn's lists instead of showing them.
using System.Collections.Generic;
using UnityEngine;

public static class EtceteraBinding
{
    public static void showWebPage(string url, bool showControls)
    {
        EtceteraStandIn.webPages.Add(url);
        Debug.Log("Etcetera: showWebPage " + url);
    }

    public static void askForReview(int launchesUntilPrompt, float hoursUntilFirstPrompt, string title, string message, string iTunesAppId)
    {
        EtceteraStandIn.reviewPrompts.Add(new EtceteraStandIn.ReviewPrompt
        {
            launchesUntilPrompt = launchesUntilPrompt,
            hoursUntilFirstPrompt = hoursUntilFirstPrompt,
            title = title,
            message = message,
            appId = iTunesAppId
        });
        Debug.Log("Etcetera: askForReview " + title);
    }

    public static bool isEmailAvailable()
    {
        return EtceteraStandIn.emailAvailable;
    }

    public static void showMailComposer(string toAddress, string subject, string body, bool isHTML)
    {
        EtceteraStandIn.mails.Add(new EtceteraStandIn.Mail { to = toAddress, subject = subject, body = body, isHTML = isHTML });
        Debug.Log("Etcetera: showMailComposer to " + toAddress + ": " + subject);
    }
}

// Host-facing settings and records of the Etcetera stand-in.
public static class EtceteraStandIn
{
    public class ReviewPrompt
    {
        public int launchesUntilPrompt;
        public float hoursUntilFirstPrompt;
        public string title;
        public string message;
        public string appId;
    }

    public class Mail
    {
        public string to;
        public string subject;
        public string body;
        public bool isHTML;
    }

    // Whether the device can send mail (isEmailAvailable).
    public static bool emailAvailable = true;

    public static readonly List<string> webPages = new List<string>();
    public static readonly List<ReviewPrompt> reviewPrompts = new List<ReviewPrompt>();
    public static readonly List<Mail> mails = new List<Mail>();
}
