/*
 * Contact modal that fills its terms, policy and rights tabs from text assets, opens further
 * modals from prefabs and builds a contact mail. The mail flow runs as a coroutine: it makes sure
 * a ProfileController sits on this object, waits for the user profile, then escapes a subject and
 * a body carrying the nickname and friend code into a mailto URL and opens it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Modal;

using System;

public class ContactController : ModalController
{
    public TextAsset tos;
    public TextAsset policy;
    public TextAsset rights;

    public void Initialize()
    {
        if(tos != null)
        {
            // When tos is assigned, the first three tab pages under Modal/Tab/Content receive the
            // terms, policy and rights texts in that order.
            transform.Find("Modal/Tab/Content").GetChild(0).Find("Scroll View/Viewport/Content/Text").GetComponent<Text>().text = tos.text;
            transform.Find("Modal/Tab/Content").GetChild(1).Find("Scroll View/Viewport/Content/Text").GetComponent<Text>().text = policy.text;
            transform.Find("Modal/Tab/Content").GetChild(2).Find("Scroll View/Viewport/Content/Text").GetComponent<Text>().text = rights.text;
        }
        // Then calls the inherited three-argument Initialize with every argument null.
        Initialize(null, null, null);

    }
    
    //ヘルプを開く
    public void OnClickHelp()
    {
        GameObject XG01 = Resources.Load("Common/Prefabs/Modal/XG01") as GameObject;
        Instantiate(XG01).GetComponent<HelpController>().Initialize();
    }


    //規約とポリシーを開く
    public void OnClickPolicy()
    {
        GameObject XH02 = Resources.Load<GameObject>("Common/Prefabs/Modal/XH02");
        (Instantiate(XH02)).GetComponent<ContactController>().Initialize();
    }


    //お問い合わせを開く
    public void OnClickContact()
    {
        StartCoroutine(ICreateContactMail());
    }

    private IEnumerator ICreateContactMail()
    {
        // Adds the component on first use, so the lookup below always finds one.
        if (GetComponent<ProfileController>() == null)
        {
            gameObject.AddComponent<ProfileController>();
        }
        var profilectrl = GetComponent<ProfileController>();
        
        yield return StartCoroutine(profilectrl.IGetUserProfile(() => { StartCoroutine(ICreateContactMail()); }));

        // Stops without opening mail if no profile came back or its status is not Success.
        if (profilectrl.result_userprofile == null || profilectrl.result_userprofile.status != (int)APIResponseStatus.Success)
        {
            yield break;
        }

        string mailAddress = @"support@tencount-mail.example";
        string subject = @"【テンカウント for App react】お問い合わせ, " + profilectrl.result_userprofile.response.profile.nickname + ", " + profilectrl.result_userprofile.response.profile.friend_code;
        int pin = int.Parse(profilectrl.result_userprofile.response.profile.pin);
        string breakline = "\n";
        string body = "";
        body += breakline + breakline + breakline;
        body += "----- 以下の内容は変更せず、上記にお問い合わせ内容を入力してください -----" + breakline;
        body += "name: " + profilectrl.result_userprofile.response.profile.nickname + breakline;
        body += "code: " + profilectrl.result_userprofile.response.profile.friend_code + breakline;
        // Escaping keeps newlines, spaces and Japanese text intact inside the mailto query; for
        // example a newline becomes %0A and a space becomes %20.
        body = System.Uri.EscapeDataString(body);   //特殊文字置換
        subject = System.Uri.EscapeDataString(subject);   //特殊文字置換
        string url = "mailto:" + mailAddress + "?subject=" + subject + "&body=" + body;
        Application.OpenURL(url);
        Debug.Log("OpenURL\n" + url);
    }
}
