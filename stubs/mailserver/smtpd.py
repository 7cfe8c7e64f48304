"""SMTP receiver of the stub mail server (start.sh): STARTTLS and implicit TLS, AUTH against
Dovecot's users file, delivery into the recipient's INBOX through doveadm. Local users only."""
import os
import ssl
import subprocess
import sys
import time

from aiosmtpd.controller import Controller
from aiosmtpd.smtp import AuthResult

STATE = os.environ.get("PELNEVEL_MAIL_STATE", "/tmp/pelnevel-mail")


def users():
    result = {}
    with open(os.path.join(STATE, "users")) as f:
        for line in f:
            name, _, password = line.strip().partition(":")
            result[name.lower()] = password.replace("{PLAIN}", "", 1)
    return result


def authenticator(server, session, envelope, mechanism, auth_data):
    login = auth_data.login.decode().lower()
    return AuthResult(success=users().get(login) == auth_data.password.decode())


class Deliver:
    async def handle_RCPT(self, server, session, envelope, address, rcpt_options):
        if address.lower() not in users():
            return "550 5.1.1 No such user here"
        envelope.rcpt_tos.append(address)
        return "250 OK"

    async def handle_DATA(self, server, session, envelope):
        for rcpt in envelope.rcpt_tos:
            subprocess.run(["doveadm", "-c", os.path.join(STATE, "dovecot.conf"), "save", "-u", rcpt.lower(), "-m", "INBOX"],
                           input=envelope.original_content, check=True)
        return "250 Message accepted for delivery"


def main():
    plain_port, tls_port = int(sys.argv[1]), int(sys.argv[2])
    context = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
    context.load_cert_chain(os.path.join(STATE, "server.crt"), os.path.join(STATE, "server.key"))
    starttls = Controller(Deliver(), hostname="127.0.0.1", port=plain_port, tls_context=context,
                          require_starttls=True, authenticator=authenticator, auth_require_tls=True)
    implicit = Controller(Deliver(), hostname="127.0.0.1", port=tls_port, ssl_context=context,
                          authenticator=authenticator, auth_require_tls=False)
    starttls.start()
    implicit.start()
    while True:
        time.sleep(3600)


if __name__ == "__main__":
    main()
