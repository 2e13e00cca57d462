VAR PatreonMode = false

-> route2.start

=== route2 ===
= start
#chat:lena
#progress:L1.Hello
Hi, I'm Lena. #sp:speaker
Nice to meet you! #sp:mc
lena_1 #ph:speaker
-> finale

= finale
#chat:lena
#progress:L2.Goodbye.down
#endingNode:end
Take care! #sp:speaker
You too! #sp:mc #ending:end
-> END
