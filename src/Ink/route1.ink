VAR PatreonMode = false
VAR sam = false

-> route1.intro

=== route1 ===
= intro
#chat:mia
#progress:A.Hello
Hey, it's Mia! #sp:speaker
Mia shared a location. #sp:system
Hi Mia! #sp:mc
mia_1 #ph:speaker
~ sam = true
My friend Sam will text you. #sp:speaker
-> sam_intro

= sam_intro
#chat:sam
#progress:B.Sam.right
Hi, Sam here. #sp:speaker
Hi Sam! #sp:mc
-> selfie

= selfie
#chat:mia
Send me a selfie? #sp:speaker
mia_2 #ph:mc
Now one with the camera! #sp:speaker
mia_3 #ph:photo
Lovely. #sp:speaker #timeskip:5
Mia pinned your photo. #flagSet:FF8800
-> chat_loop

= chat_loop
#chat:mia
Anything else? #sp:speaker
* [Tell me about you] Tell me about you.
  I like photos. #sp:speaker
  -> chat_loop
* [That's all] That's all for today.
  -> next_day

= next_day
#chat:mia
#progress:C.Tuesday.dleft
Tuesday #dayskip:Tuesday
Good morning, Mia! #sp:mc
Morning! #sp:speaker #timeskip:30
-> decision

= decision
#chat:mia
#progress:D.Decision
Wednesday 07:30 #dayskip:Wednesday_0730
Dinner tonight? #sp:speaker
* [Yes] Yes, I'd love to!
  -> good_end
* [No] Sorry, I can't.
  -> bad_end

= good_end
#chat:mia
#progress:good.Dinner.dright
#endingNode:good
See you at eight! #sp:speaker
-> epilogue

= epilogue
#chat:sam
#noJumpPoint:
Mia looks happy. #sp:speaker
Glad to hear it. #sp:mc
Sam sent a heart. #sp:system #ending:good
-> END

= bad_end
#chat:mia
#progress:bad.Alone.left
#endingNode:bad
Maybe another time. #sp:speaker #ending:bad
-> decision //IGNORE
