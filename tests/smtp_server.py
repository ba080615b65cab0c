#!/usr/bin/python3
"""Test SMTP server on 127.0.0.1 (Debian's python3-aiosmtpd): plain, STARTTLS or SMTPS, with AUTH
when a user is given. It lists DSN, refuses recipients at refused.example.com, and writes each
message it accepts as N.json (envelope and the parsed message) into the output folder.

usage: smtp_server.py PORT MODE(plain|starttls|smtps) OUTDIR [CERT KEY] [USER PASSWORD]"""
import asyncio, base64, email, email.policy, json, os, re, ssl, sys, time
from aiosmtpd.controller import Controller
from aiosmtpd.smtp import SMTP, AuthResult

port, mode, out = int(sys.argv[1]), sys.argv[2], sys.argv[3]
cert, key = (sys.argv[4], sys.argv[5]) if len(sys.argv) > 5 else (None, None)
user, password = (sys.argv[6], sys.argv[7]) if len(sys.argv) > 7 else (None, None)
tls = None
if cert:
    tls = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
    tls.load_cert_chain(cert, key)
    # Mono's SmtpClient starts TLS with its own protocol choice (it ignores
    # ServicePointManager.SecurityProtocol), so older versions are accepted too.
    tls.minimum_version = ssl.TLSVersion.TLSv1
    tls.set_ciphers('DEFAULT:@SECLEVEL=0')


class DsnSMTP(SMTP):
    async def smtp_RCPT(self, arg):
        # NOTIFY (RFC 3461) is taken off and kept; aiosmtpd refuses unknown RCPT parameters.
        notify = re.search(r'\s+NOTIFY=(\S+)', arg or '', re.I)
        if notify:
            arg = arg[:notify.start()] + arg[notify.end():]
        count = len(self.envelope.rcpt_tos)
        await super().smtp_RCPT(arg)
        if notify and len(self.envelope.rcpt_tos) > count:
            self.envelope.rcpt_options.append('NOTIFY=' + notify.group(1).upper())


class Handler:
    async def handle_EHLO(self, server, session, envelope, hostname, responses):
        session.host_name = hostname
        return responses[:-1] + ['250-DSN', responses[-1]]

    async def handle_RCPT(self, server, session, envelope, address, rcpt_options):
        if address.endswith('@refused.example.com'):
            return '550 5.1.1 Recipient refused'
        envelope.rcpt_tos.append(address)
        return '250 OK'

    async def handle_DATA(self, server, session, envelope):
        message = email.message_from_bytes(envelope.original_content, policy=email.policy.default)
        body = message.get_body(('plain', 'html'))
        record = {
            'mail_from': envelope.mail_from, 'rcpt_tos': envelope.rcpt_tos, 'rcpt_options': envelope.rcpt_options,
            'user': session.auth_data.login.decode() if session.auth_data else None,
            'tls': server.transport.get_extra_info('ssl_object').version() if server.transport.get_extra_info('ssl_object') else None,
            'headers': {k: str(v) for k, v in message.items()},
            'body': body.get_content() if body else None,
            'attachments': [{'name': p.get_filename(), 'type': p.get_content_type(),
                             'data': base64.b64encode(p.get_payload(decode=True)).decode()}
                            for p in message.iter_attachments()],
        }
        name = os.path.join(out, '%d.json' % time.time_ns())
        with open(name + '.tmp', 'w', encoding='utf-8') as f:
            json.dump(record, f)
        os.rename(name + '.tmp', name)
        return '250 Message accepted'


def authenticate(server, session, envelope, mechanism, auth_data):
    return AuthResult(success=auth_data.login.decode() == user and auth_data.password.decode() == password,
                      handled=False, auth_data=auth_data)


class TestController(Controller):
    def factory(self):
        return DsnSMTP(self.handler, **self.SMTP_kwargs)


kwargs = {}
if mode == 'starttls':
    kwargs.update(tls_context=tls, require_starttls=True)
if user:
    # aiosmtpd sees TLS only after STARTTLS, so with SMTPS it must offer AUTH without it.
    kwargs.update(authenticator=authenticate, auth_required=True, auth_require_tls=mode != 'smtps')
controller = TestController(Handler(), hostname='127.0.0.1', port=port,
                            ssl_context=tls if mode == 'smtps' else None, **kwargs)
controller.start()
print('ready', flush=True)
sys.stdin.read()
controller.stop()
