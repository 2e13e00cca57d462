VAR PatreonMode = false

-> route0.welcome

=== route0 ===
= welcome
#chat:guide
#progress:T.Welcome
Hi! I'm your guide. #sp:speaker
Messages from the story appear here. #sp:system
Got it, thanks! #sp:mc
Ready to pick a reply? #sp:speaker
* [Yes] Yes, let's go!
* [Not yet] Give me a second.
- Now send me a photo. #sp:speaker
guide_1 #ph:mc
That's all. Have fun! #sp:speaker #tutorial:done
-> END
