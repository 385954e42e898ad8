#!/usr/bin/env python3
"""Makes an unsigned ID token for the Google sign-in stand-in on this machine.
Usage: make-token.py EMAIL SUBJECT GIVEN_NAME [FAMILY_NAME] [PICTURE_URL]"""
import base64, json, sys

def parte(obj):
    return base64.urlsafe_b64encode(json.dumps(obj).encode()).decode().rstrip("=")

email, sub, nombre = sys.argv[1:4]
apellido = sys.argv[4] if len(sys.argv) > 4 else ""
foto = sys.argv[5] if len(sys.argv) > 5 else ""
claims = {"sub": sub, "email": email, "given_name": nombre, "family_name": apellido, "picture": foto}
print(parte({"alg": "none", "typ": "JWT"}) + "." + parte(claims) + ".sin-firma")
