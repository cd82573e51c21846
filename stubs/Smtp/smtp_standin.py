"""Stand-in for smtp.gmail.com:587, which can't be reached from here: an aiosmtpd server on
127.0.0.1:587 with STARTTLS (certificate and key given as arguments) and AUTH that accepts any login.
Each message is saved as one .eml file (the bytes received) in $SMTP_MAIL_DIR, default /tmp/smtp-mail."""
import asyncio, os, ssl, sys, time
from aiosmtpd.smtp import SMTP, AuthResult

mail_dir = os.environ.get("SMTP_MAIL_DIR", "/tmp/smtp-mail")


class SaveToFile:
    async def handle_DATA(self, server, session, envelope):
        os.makedirs(mail_dir, exist_ok=True)
        with open(os.path.join(mail_dir, "%d.eml" % time.time_ns()), "wb") as f:
            f.write(envelope.content)
        return "250 OK"


SMTP.line_length_limit = 1 << 20  # Mono's SmtpClient sends an HTML body unwrapped, as one line
tls = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
tls.load_cert_chain(sys.argv[1], sys.argv[2])
tls.set_ciphers("DEFAULT:@SECLEVEL=0")  # else OpenSSL refuses Mono's TLS client: NO_SUITABLE_SIGNATURE_ALGORITHM
loop = asyncio.new_event_loop()
asyncio.set_event_loop(loop)
loop.run_until_complete(loop.create_server(
    lambda: SMTP(SaveToFile(), hostname="smtp.gmail.com", tls_context=tls, require_starttls=True,
                 authenticator=lambda *args: AuthResult(success=True)),
    "127.0.0.1", 587))
loop.run_forever()
